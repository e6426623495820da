/*
 * Checks that texts follow the chosen language: after a fresh boot the welcome and the casino
 * roulette's label read in English, then the settings' Russian button swaps the font, shrinks its
 * size and translates the label, and the English button restores both. The finally block returns
 * to English, as tests share one process.
 */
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
                var settings = Launch.Window<UISettingsInterface>();
                // The first swapper target's font and size are kept to compare after each switch.
                var title = Launch.Part<Text[]>(settings.GetComponent<LanguageFontSwapper>(), "possibleTargets")[0];
                var font = title.font;
                var size = title.fontSize;
                Launch.Click(settings, "rusButton");
                Assert.NotSame(font, title.font);
                Assert.True(title.fontSize < size);
                // The switch closes the roulette, so the casino is tapped again to read the same
                // label.
                Assert.False(roulette.IsOpened);
                Launch.Tap(Mimenia.SDK.Player.Current.Entities.GetEntity("casino"));
                Assert.Equal("Крутить", label.text);
                Launch.Click(UIMainInterface.MainInterface, "settingsButton");
                Launch.Click(settings, "engButton");
                // Same checks that the very font object returns, not just an equal one.
                Assert.Same(font, title.font);
                Assert.Equal(size, title.fontSize);
            }
            finally { Language.SwitchLanguage(LanguageCode.EN); }
        }
    }
}
