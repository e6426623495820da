/*
 * Item description tag resolved once per instance. CacheTag takes Tag, or the category's default
 * for TagType if Tag is empty. It replaces {0} with the item name and {1} with its producer's name
 * when one exists, then keeps the result for later calls.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemDescription
{
	public static readonly string[] Defaults;

	static ItemDescription()
	{
		string[] names = Enum.GetNames(typeof(Type));
		Defaults = new string[names.Length];
		for (int i = Defaults.Length - 1; i >= 0; --i)
			Defaults[i] = "{0}_" + names[(byte)i];
	}

	public enum Type : byte
	{
		info,
		info_use
	}

	[NonSerialized] public readonly Type TagType;

	public string Tag;
	public Sprite Icon;

	public ItemDescription(Type _tagType, string _tag)
	{
		TagType = _tagType;
		Tag = _tag;
	}

	private string cachedTag;

	public string CacheTag(ItemData _item)
	{
		if (!string.IsNullOrEmpty(cachedTag))
			return cachedTag;

		_item.Settings = ItemDatabase.instance.categorySettings.Find(t => t.category == _item.Category);
		cachedTag = (string.IsNullOrEmpty(Tag) ? _item.Settings.DefaultDescriptions[(byte)TagType] : Tag)
			.Replace("{0}", _item.name);

		EntityData producer = EntityDatabase.instance.GetProducer(_item.id);
		if(producer != null)
			cachedTag = cachedTag.Replace("{1}", producer.name);

		return cachedTag;
	}
}
