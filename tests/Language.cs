using Mimenia.SDK.GUI;
using UnityEngine;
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
            var label = new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(UILocale));
            label.GetComponent<UILocale>().LocaleTag = "welcome_home";
            Assert.Equal("Welcome home!", label.GetComponent<Text>().text);
            try
            {
                Language.SwitchLanguage(LanguageCode.RU);
                Assert.Equal(Language.Get("welcome_home"), label.GetComponent<Text>().text);
                Assert.NotEqual("Welcome home!", label.GetComponent<Text>().text);
                label.SetActive(false);
                Language.SwitchLanguage(LanguageCode.EN);
                Assert.NotEqual("Welcome home!", label.GetComponent<Text>().text);
                label.SetActive(true);
                Language.SwitchLanguage(LanguageCode.EN);
                Assert.Equal("Welcome home!", label.GetComponent<Text>().text);
            }
            finally { Language.SwitchLanguage(LanguageCode.EN); }
        }
    }
}
