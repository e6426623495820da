using System;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Заставляет друзьей всегда видеть _behaviour. Например, чтобы друг видел таймеры.
	/// </summary>
	public class EntityFriendKeepBehaviourAttribute : Attribute
	{
		/// <summary>
		/// Marks a behaviour that non-current players keep unchanged. It is ignored when
		/// EntityFriendsSwitchBehaviourAttribute is also present.
		/// </summary>
		public EntityFriendKeepBehaviourAttribute()
		{
		}

	}
}
