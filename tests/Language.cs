using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LanguageTests
    {
        [Fact]
        public void J55_ShowTextsInThePlayersLanguage()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Assert.Equal("Welcome to your town! Let's build it together.", Launch.Part<Text>(Launch.Window<UITutorialInterface>(), "text").text);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            Launch.Tap(Mimenia.SDK.Player.Current.Entities.GetEntity("casino"));
            var roulette = Launch.Window<UIRoulette>();
            var label = Launch.Part<UILocale>(roulette, "rollLocale").GetComponent<Text>();
            Assert.Equal("Spin", label.text);
            try
            {
                Launch.Click(UIMainInterface.MainInterface, "settingsButton");
                Launch.Click(Launch.Window<UISettingsInterface>(), "rusButton");
                Assert.False(roulette.IsOpened);
                Launch.Tap(Mimenia.SDK.Player.Current.Entities.GetEntity("casino"));
                Assert.Equal("Крутить", label.text);
            }
            finally { Language.SwitchLanguage(LanguageCode.EN); }
        }
    }
}
