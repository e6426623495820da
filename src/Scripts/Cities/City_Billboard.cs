/*
 * Shows a city entity's name on a TextMesh, wrapping long names and sizing short ones to fit; Init
 * hooks the entity's name-change event and OnDestroy unhooks it.
 */
using UnityEngine;

public class CityBillboard : LanguageReciever, IEntityView {

	#region Public Variables

	public float DefaultCharacterSize = 0.12f;
	public float MaxCharacterSize = 0.25f;

	#endregion

	#region Private Variables

	[SerializeField]
	private TextMesh text;

	private EntityCityBillboard Owner;

	#endregion

	#region Private Methods

	/// <summary>
	/// Names over 7 characters that contain a space wrap at DefaultCharacterSize; all others stay
	/// on one line at 0.9 / length, capped at MaxCharacterSize, so "Ur" gets 0.25 instead of 0.45.
	/// </summary>
	private void SetNameForBillboard(string input) {
		if(input.Length > 7 && input.Contains(" ")) {
			text.characterSize = DefaultCharacterSize;
			string[] split = input.Split(' ');
			if(split.Length == 2) {
				text.text = input.Replace(" ", "\r\n");
			}
			else {
				text.text = SplitString(split, 8);
			}
		}
		else {
			float charSize = 0.9f / input.Length;
			text.characterSize = charSize < MaxCharacterSize ? charSize : MaxCharacterSize;
			text.text = input;
		}
	}

	/// <summary>
	/// Greedy wrap in which each word counts its length plus one: with max 8, New York City Hall
	/// gives "New York ", "City " and "Hall " on three lines.
	/// </summary>
	private static string SplitString(string[] split, int max) {
		string result = string.Empty;
		int lenght = 0;
		foreach(string item in split) {
			if(lenght + item.Length <= max) {
				result += item + " ";
				lenght += item.Length + 1;
			}
			else {
				lenght = item.Length + 1;
				result += "\r\n" + item + " ";
			}
		}

		return result;
	}

	#endregion

	#region Public Methods

	public override void ChangedLanguage (LanguageCode _code) {
		if(Owner.IsDefaultName) {
			SetNameForBillboard(Owner.CityName);
		}
	}

	public void Init (Mimenia.SDK.Entities.EntityBase _base, EntityData _data) {
		Owner = _base as EntityCityBillboard;
		if(Owner != null) {        
			Owner.OnNameChanged += SetNameForBillboard;
			SetNameForBillboard(Owner.CityName);
		}
	}

	#endregion

	#region Unity Methods

	void OnDestroy() {
		if(Owner == null)
			return;
		
		Owner.OnNameChanged -= SetNameForBillboard;
        
    }

	#endregion

}
