/*
 * Window that explains a people shortage and steers the player towards housing or administration
 * buildings. Show closes the shop, opens the people panel and waits until no window is open before
 * running InitWork (houses) or InitMax (administration). Each of these either moves the camera to
 * a building under construction or opens the shop on the matching category together with this
 * window. OnOpen and OnClose add and remove the close listeners.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class NeedPeopleMessages : WindowBase {
	public static NeedPeopleMessages Instance { get; set; }

	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button okButton;
	[SerializeField]
	private Text titleText;
	[SerializeField]
	private Text desText;
	[SerializeField]
	private Image peopleImage;

	private const string MaxPeopleTitleLocale = "maxPeopleLocale";
	private const string MaxPeopleTextLocale = "maxPeopleTextLocale";
	private const string WorkPeopleTitleLocale = "workPeopleLocale";
	private const string WorkPeopleTextLocale = "workPeopleTextLocale";

	protected override void Awake ()
	{
		base.Awake ();
		Instance = this;
	}

	/// <summary>
	/// Looks for the first house entry in the database with a non-null last pack. If there is none
	/// and the player has a house builder, the camera shows that builder and no window opens;
	/// otherwise the shop opens on houses along with this window.
	/// </summary>
	public void InitWork()
	{
		EntityBuildData packLast = null;
		List<DatabaseEntry> entityList = EntityDatabase.instance.entries.FindAll((DatabaseEntry t) => ((EntityData)t).Category == EntityCategory.House);
		foreach (EntityData entity in entityList)
		{
			packLast = entity.GetPackLast(null);
			if (packLast != null) break;
		}

		EntityBase entity1 = Player.Current.Entities.GetEntities(EntityCategory.House).Find(x => x is EntityBuilder);
		
		if (packLast == null && entity1 != null)
		{
			GameCamera.instance.ShowObject(entity1.ViewObjectTransform, null, false, default(Vector3), true);
			return;
		}
		ShopWindow.Show(EntityCategory.House);
		Open();
		titleText.text = Language.Get(WorkPeopleTitleLocale);
		desText.text = Language.Get(WorkPeopleTextLocale);
		peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.People);
	}

	/// <summary>
	/// Same flow as InitWork, but over administration buildings, with the max-people texts and
	/// sprite.
	/// </summary>
	public void InitMax()
	{
		EntityBuildData packLast = null;
		List<DatabaseEntry> entityList = EntityDatabase.instance.entries.FindAll((DatabaseEntry t) => ((EntityData)t).Category == EntityCategory.Administration);
		foreach (EntityData entity in entityList)
		{
			packLast = entity.GetPackLast(null);
			if (packLast != null) break;
		}

		EntityBase entity1 = Player.Current.Entities.GetEntities(EntityCategory.Administration).Find(x => x is EntityBuilder);
		
		if (packLast == null && entity1 != null)
		{
			GameCamera.instance.ShowObject(entity1.ViewObjectTransform, null, false, default(Vector3), true);
			return;
		}
		ShopWindow.Show(EntityCategory.Administration);
		Open();
		titleText.text = Language.Get(MaxPeopleTitleLocale);
		desText.text = Language.Get(MaxPeopleTextLocale);
		peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
	}

	/// <summary>
	/// Both paths go through WaitCloseWindows, so the Init methods run only after the shop closed
	/// here and any other open windows are gone.
	/// </summary>
	public void Show(bool max = false)
	{
		WindowBase.Close<ShopWindow>();
		HUD.instance.ShowPeoplePanel();
		if (max)
			UIMainInterface.MainInterface.WaitCloseWindows(InitMax);
		else 
			UIMainInterface.MainInterface.WaitCloseWindows(InitWork);
	}

	public override void OnOpen ()
	{
		// These listeners are removed again in OnClose, so reopening the window does not stack
		// duplicate close handlers.
		okButton.onClick.AddListener(() => Close(false));
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose ()
	{
		okButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
