/*
 * Byte-backed entity category and state; state NONE is set to zero explicitly, and the following
 * states count up from it.
 */
namespace Mimenia.SDK.Entities
{
	public enum EntityCategory : byte
	{
		None, Unknown, House, Housing, RESIDENT, Farm, Factory, Fence, Decoration, Decorator, Yard, Animal, Administration, Road, Clicker, Customer, Garbage
	}

	public enum EntityState : byte
	{
		NONE = 0, IDLE, MOVE, PRODUCE, UPGRADE, BROKEN, ATTACK, READY, ACTIVE, RUN
	}
}
