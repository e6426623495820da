using System;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// У друзей используется другой бехабиур
	/// </summary>
	public class EntityFriendsSwitchBehaviourAttribute : Attribute
	{
		public readonly Type TargetBahviour;
		
		/// <summary>
		/// Non-current players get _targetBahviour in place of the marked type. This takes
		/// precedence over EntityFriendKeepBehaviourAttribute.
		/// </summary>
		public EntityFriendsSwitchBehaviourAttribute(Type _targetBahviour)
		{
			TargetBahviour = _targetBahviour;
		}
	}
}
