/*
 * ItemCategory is stored as a byte; ProcessMethod and DisplayType are plain sequential enums, not
 * flags.
 */
namespace Mimenia.SDK.Items
{
	public enum ItemCategory : byte
	{
		None, Currency, Resource, Product, Seed, Tool, Notch, Long
	}

	public enum ProcessMethod
	{
		Reject, Truncate, NoCheck, Force, Cancel, Add, Adding, SERVER, Guaranteed, INSTANT, SKIP_EVENTS, Purchase, Gain, POPUP, Deliver
	}

	public enum DisplayType
	{
		Normal, Drop, DropNoProject, Hidden, DoNotShow, Popup, ToPlayerHud, Auto
	}
}
