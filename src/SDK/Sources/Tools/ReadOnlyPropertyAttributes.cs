/*
 * Inspector attributes that carry a display name. Unity selects a property drawer by attribute
 * type, so the object, Int32 and Vector3 subclasses, which add only their type, can each be
 * matched by their own drawer.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools {
	public abstract class ReadOnlyPropertyAttribute : PropertyAttribute {
		public string Displayname { get; private set; }

		public ReadOnlyPropertyAttribute(string displayName) {
			this.Displayname = displayName;
		}
	}

	public class ReadOnlyObjectAttribute : ReadOnlyPropertyAttribute {
		public ReadOnlyObjectAttribute(string displayName) : base(displayName) { }
	}

	public class ReadOnlyInt32Attribute : ReadOnlyPropertyAttribute {
		public ReadOnlyInt32Attribute(string displayName) : base(displayName) { }
	}

	public class ReadOnlyVector3Attribute : ReadOnlyPropertyAttribute {
		public ReadOnlyVector3Attribute(string displayName) : base(displayName) { }
	}
}
