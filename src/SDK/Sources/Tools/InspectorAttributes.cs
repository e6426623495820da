/*
 * Unity PropertyAttribute markers whose data custom inspector drawers read: a database type for
 * ids or type switching, an optional category filter, a field name and value for conditional
 * visibility, and bare markers for hiding and positioning fields.
 */
using System;
using UnityEngine;

public class IdAttribute : PropertyAttribute {
	public readonly Type Database;

	public IdAttribute(Type _database) {
		this.Database = _database;
	}
}

public class DatabaseEntryFilterAttribute : PropertyAttribute {
	public readonly string Category;

	/// <summary>
	/// Without an argument, Category is null.
	/// </summary>
	public DatabaseEntryFilterAttribute(string _category = null) {
		this.Category = _category;
	}
}

public class TypeSwitchAttribute : PropertyAttribute {
	public readonly Type Database;

	public TypeSwitchAttribute(Type _database) {
		this.Database = _database;
	}
}

public class ConditionVisibleAttribute : PropertyAttribute {
	public readonly string Field;
	public readonly string Value;

	public ConditionVisibleAttribute(string _field, string _value) {
		this.Field = _field;
		this.Value = _value;
	}
}

public class HideInPlayAttribute : PropertyAttribute { }

public class HideInEditorAttribute : PropertyAttribute { }

public class VectorPositionerAttribute : PropertyAttribute { }

public class ItemDataSelectorAttribute : PropertyAttribute { }
