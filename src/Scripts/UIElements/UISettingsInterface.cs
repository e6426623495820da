/*
 * Settings window whose buttons are wired once in Awake: close, Facebook login or logout, sound
 * and music toggles, one button per language, and an info button. Each language button highlights
 * itself through SwitchLanguage and also changes the game language. Init, run from OnOpen, syncs
 * the toggles and the highlighted language with the current state. The help, forum and
 * phone-settings listeners are added on each OnOpen and removed on OnClose. MakeReport builds a
 * support mail from the player id, localized prompts, bundle info and a stored log, then opens it
 * as a mailto link.
 */
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Config;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;


public class UISettingsInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;            // Кнопка закрыть
    [SerializeField]
    private ImageToggle soundButton;         // Кнопка звуков
    [SerializeField]
    private ImageToggle musicButton;         // Кнопка музыки
    [SerializeField]
    private Button facebookButton;         // Кнопка фейсбука
    [SerializeField]
    private Button forumButton;            // Кнопка форума
    [SerializeField]
    private Button helpButton;             // Кнопка помощи
    [SerializeField]
    private Button settingsButton;         // Кнопка настроек телефона
    [SerializeField]
    private Button rusButton;              // Кнопка языка
    [SerializeField]
    private Button engButton;              // Кнопка языка
    [SerializeField]
    private Button deButton;               // Кнопка языка
    [SerializeField]
    private Button korButton;             // Кнопка языка
    [SerializeField]
    private Button frButton;              // Кнопка языка
    [SerializeField]
    private Button jaButton;              // Кнопка языка
    [SerializeField]
    private Button ptButton;              // Кнопка языка
    [SerializeField]
    private Button chButton;              // Кнопка языка
    [SerializeField]
    private Button itButton;              // Кнопка языка
    [SerializeField]
    private Button esButton;              // Кнопка языка
    [SerializeField]
    private Button twButton;              // Кнопка языка
    [SerializeField]
    private Button infoButton;             // Кнопка дополнительной информации
    // Ссылки в сцене на компоненты
    private static UISettingsInterface instance;
    /// <summary>
    /// Recipient of the support mail that MakeReport builds.
    /// </summary>
    public string helpEMail;
    protected override void Awake()
    {
        // Awake runs once per object, so these listeners are added a single time. The help, forum
        // and settings listeners are handled in OnOpen instead.
        base.Awake();
        instance = this;
        closeButton.onClick.AddListener(delegate { Close(false); });                        // Закрываем панель по нажатию
        facebookButton.onClick.AddListener(delegate
        {
            // Logs out when already logged in; otherwise starts a login with an empty callback.
            // The window closes in either case.
            if (SocialManager.facebookLoggedIn)
                SocialManager.FacebookLogout();
            else
                SocialManager.FacebookLogin(delegate { });

            Close(false);
        });
        // Each handler first moves the highlight to its own button, then switches the game
        // language. Both calls use the same code, which keeps the highlighted button and the
        // active language in step.
        engButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.EN); Language.SwitchLanguage(LanguageCode.EN); });  // Переключение языка на английский
        rusButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.RU); Language.SwitchLanguage(LanguageCode.RU); });  // Переключение языка на русский
        deButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.DE); Language.SwitchLanguage(LanguageCode.DE); });    // Переключение языка на немецкий
        korButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.KO); Language.SwitchLanguage(LanguageCode.KO); });    // Переключение языка на корейский
        frButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.FR); Language.SwitchLanguage(LanguageCode.FR); });    // Переключение языка на французский
        jaButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.JA); Language.SwitchLanguage(LanguageCode.JA); });    //Переключение языка на японский
        ptButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.PT); Language.SwitchLanguage(LanguageCode.PT); });    //Переключение языка на португальский
        chButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.ZH); Language.SwitchLanguage(LanguageCode.ZH); });    //Переключение языка на китайский
        itButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.IT); Language.SwitchLanguage(LanguageCode.IT); });    // Переключение языка на итальянский
        esButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.ES); Language.SwitchLanguage(LanguageCode.ES); });    // Переключение языка на испанский
        twButton.onClick.AddListener(delegate { SwitchLanguage(LanguageCode.TW); Language.SwitchLanguage(LanguageCode.TW); });    // Переключение языка на тайванский

        soundButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            // The button reads SoundManager.sfx back after the toggle, so it shows the stored
            // state rather than assuming the flip succeeded.
            SoundManager.ToggleSound(!SoundManager.sfx);
            soundButton.Active = SoundManager.sfx;
        });

        musicButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Same pattern as the sound toggle, applied to the music flag.
            SoundManager.ToggleMusic(!SoundManager.music);
            musicButton.Active = SoundManager.music;
        });

        infoButton.onClick.AddListener(ShowInfo);
    }

    // BUTTON DELEGATES

    private void Forums()
    {
        // Opens the forum link held by BundleManager.
        NativeTools.OpenURL(BundleManager.forumLink);
    }

    public void ShowInfo()
    {
        // Closes this window before opening UISystemInfo with the full bundle info.
        Close(false);
        GUIManager.Instance.GetWindow<UISystemInfo>().Show(CurrentBundle.fullInfo);
    }

    private void Help()
    {
        MakeReport();
    }

    public static void MakeReport(string _additionalInfo = null)
    {
        // The subject and body are URL-escaped separately before being joined, because the body
        // contains spaces and line breaks.
        string subject = "help to " + Player.Current.UserId;
        subject = StringUtils.EscapeURL(subject);

        // The log is read from player prefs under "data_0" and becomes the last block of the body.
        string glsLog = PlayerPrefs.GetString("data_0");
        string body;
        if (_additionalInfo == null)
        {
            body = String.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, glsLog);
        }
        else
        {
            // With extra info, that info sits between the bundle info and the log. Each block is
            // separated by blank lines.
            body = String.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n\r\n{4}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, _additionalInfo, glsLog);
        }

        body = StringUtils.EscapeURL(body);

        // The result has the form mailto:helpEMail?subject=...&body=..., and it is opened through
        // NativeTools.
        string tempString = "mailto:" + instance.helpEMail + "?subject=" + subject + "&body=" + body;

        NativeTools.OpenURL(tempString);
    }

    private void OpenSettings()
    {
        NativeTools.OpenURL("http://");
    }

    private void SwitchLanguage(LanguageCode code)
    {
        // Every toggle is reset first so that only the chosen one ends up highlighted. Codes
        // without a case fall back to the English button.
        rusButton.GetComponent<LanguageToggleButton>().SetActive(false);
        engButton.GetComponent<LanguageToggleButton>().SetActive(false);
        korButton.GetComponent<LanguageToggleButton>().SetActive(false);
        deButton.GetComponent<LanguageToggleButton>().SetActive(false);
        frButton.GetComponent<LanguageToggleButton>().SetActive(false);
        jaButton.GetComponent<LanguageToggleButton>().SetActive(false);
        ptButton.GetComponent<LanguageToggleButton>().SetActive(false);
        chButton.GetComponent<LanguageToggleButton>().SetActive(false);
        itButton.GetComponent<LanguageToggleButton>().SetActive(false);
        esButton.GetComponent<LanguageToggleButton>().SetActive(false);
        twButton.GetComponent<LanguageToggleButton>().SetActive(false);

        switch (code)
        {
            case LanguageCode.RU:
                rusButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.EN:
                engButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.DE:
                deButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.KO:
                korButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.FR:
                frButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.JA:
                jaButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.PT:
                ptButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.ZH:
                chButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.IT:
                itButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.ES:
                esButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            case LanguageCode.TW:
                twButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
            default:
                engButton.GetComponent<LanguageToggleButton>().SetActive(true);
                break;
        }
    }

    // INITIALIZATIONS

    private void Init()
    {
        // Reads the sound, music and language state fresh each time the window opens, so the
        // toggles match it.
        soundButton.Active = SoundManager.sfx;
        musicButton.Active = SoundManager.music;

        SwitchLanguage(Language.CurrentLanguage);
    }

    public static void Show()
    {
        // Opens the window instance that GUIManager holds, which in turn triggers OnOpen.
        GUIManager.Instance.GetWindow<UISettingsInterface>().Open();
    }

    public override void OnOpen()
    {
        // When Facebook is unavailable, the button and its child images get the grayscale
        // material, and the button stops receiving clicks and raycasts. When it is available, the
        // material is cleared and input is restored.
        facebookButton.GetComponent<EnhancedButton>().enabled = Player.FBAvailible;
        facebookButton.GetComponent<Image>().material = Player.FBAvailible ? null : Materials.Get(MaterialType.Grayscale);

        foreach (var img in facebookButton.GetComponentsInChildren<Image>())
        {
            img.material = Player.FBAvailible ? null : Materials.Get(MaterialType.Grayscale);
        }

        facebookButton.GetComponent<Image>().raycastTarget = Player.FBAvailible;
        facebookButton.interactable = Player.FBAvailible;

        // These listeners are added on each opening and removed in OnClose, so one open/close
        // cycle leaves each button with one copy.
        helpButton.onClick.AddListener(Help);
        forumButton.onClick.AddListener(Forums);
        settingsButton.onClick.AddListener(OpenSettings);
        Init();
    }

    public override void OnClose()
    {
        // RemoveAllListeners drops the runtime listeners that OnOpen added to these three buttons.
        forumButton.onClick.RemoveAllListeners();
        helpButton.onClick.RemoveAllListeners();
        settingsButton.onClick.RemoveAllListeners();
    }
}
