/*
 * Per-entity state of a component: it knows its entity, owner and settings, follows the entity's
 * lifecycle through init, destroy, frame and per-second updates, view changes and state changes,
 * and saves to and loads from a JsonObject.
 */
namespace Mimenia.SDK.Entities
{
    public interface iComponentData
    {
        EntityBase Entity { get; }
        iComponent GetOwner { get; }
        iComponentSettings GetSettings { get; }
        void Init(EntityBase _entity, iComponent _component);
        void Destroy();
        void UpdateFrame();
        void UpdateSecond(float _delta);
        void OnViewEnable(EntityView _viewObject);
        void OnViewDisable();
        void OnStateChanged(byte _stateIndex);
        void OnEditorGUI();
        JsonObject Serialize();
        void Deserialize(JsonObject _data);
        string NameShort();
    }
}
