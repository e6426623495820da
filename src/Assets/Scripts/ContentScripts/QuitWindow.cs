/*
 * Quit window built on BannerRouterWindow. Show saves the current player when quitting is offered,
 * fetches the window from GUIManager, sets the quit button's visibility from the flag and
 * refreshes banners. If banners or myFile is missing, it quits at once instead of opening, or does
 * nothing without the flag. OnOpen repeats that check, quitting if the quit button is visible and
 * closing otherwise.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Mimenia.SDK.BannerRouter;

public class QuitWindow : BannerRouterWindow
{
	[SerializeField]
	private Button closeButton = null;
	[SerializeField]
	private Button MoreAppsButton = null;

	public Button QuitButton = null;

	public static void Show(bool pShowQuitButton)
	{
		if (pShowQuitButton && Player.Active.IsCurrent())
		{
			Player.Current.Save(true, false);
		}

		QuitWindow quitWindow = GUIManager.Instance.GetWindow<QuitWindow>();

		quitWindow.QuitButton.gameObject.SetActive(pShowQuitButton);
		quitWindow.UpdateBanners(true);
		if (quitWindow.banners == null || quitWindow.myFile == null)
		{
			if (pShowQuitButton)
				NativeTools.QuitApplication();
		}
		else
		{
			quitWindow.Open();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		closeButton.onClick.AddListener(() => this.Close(false));
		QuitButton.onClick.AddListener(QuitButtonClick);
		MoreAppsButton.onClick.AddListener(MoreAppsButtonClick);
	}

	public override void OnOpen()
    {        
		UpdateBanners(true);
		base.OnOpen();
        
        WindowBackground.Show(true, this);
        
        // More-apps is only offered when TapjoyMimenia reports cached offers.
        MoreAppsButton.gameObject.SetActive(TapjoyMimenia.OffersCached);

		if (banners == null || myFile == null)        
		{
			if (QuitButton.gameObject.activeSelf)
				NativeTools.QuitApplication();
			else
				Close(false);
		}
    }

    void QuitButtonClick()
    {
        NativeTools.QuitApplication();
    }


    void MoreAppsButtonClick()
    {
        TapjoyMimenia.ShowOffers();
        Close(false);
    }

}
