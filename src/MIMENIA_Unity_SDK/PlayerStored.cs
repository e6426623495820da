/*
 * Base for Unity components tied to a player that convert their state to and from a JsonObject,
 * supply names and allow saving only for the active player.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK {
    public abstract class PlayerStored : MonoBehaviour, ISerializable<JsonObject> {
        [System.NonSerialized, HideInInspector] public Player Player;
        /// <summary>
        /// nameof makes each constant's value its own name, here the string NameShort.
        /// </summary>
        public const string NameShort = nameof(NameShort);
        public const string NameFull = nameof(NameFull);
        [CanBeNull] public abstract JsonObject Serialize();
        public abstract void Deserialize([CanBeNull] JsonObject _data);

        public virtual string GetNameShort() {
            // The lookup uses the runtime type, so each subclass supplies its own value.
            return this.GetType().GetStaticFieldValue<string>(NameShort);
        }

        public virtual string GetNameFull() {
            return this.GetType().GetStaticFieldValue<string>(NameFull);
        }

        public virtual bool CanSave() {
            // This compares identity, not equality, so two null values also count as a match.
            return ReferenceEquals(Player.Active, Player);
        }

        public virtual void OnActivated() { }
        public virtual void OnDeactivated() { }
        /// <summary>Call from your Deserialize method before you'll start Deserialize Serializable fields</summary>
        public virtual void BeforeDeserialize() { }
    }
}
