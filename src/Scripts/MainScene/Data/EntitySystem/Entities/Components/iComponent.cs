/*
 * The contract of a component type: it initialises and updates, names itself, creates per-entity
 * data through MakeData and subscribes or unsubscribes it, and manages settings objects tied to
 * database entries, covering defaults by key, lists by category, and the creating, duplicating and
 * removing of settings.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.Entities
{
    public interface iComponent
    {
        void Init();
        void Update();
        void ForceUpdate();
        void OnCreate();
        string NameShort();
        string NameFull();
        iComponentData MakeData(EntityBase _entity);
        void Subscribe(iComponentData _data);
        void Unsubscribe(iComponentData _data);
        iComponentSettings GetDefaults();
        iComponentSettings GetDefaults(string _key);
        void ClearDefaults(string _key);
        List<iComponentSettings> GetSettings();
        List<iComponentSettings> GetSettings(string _categoryKey);
        iComponentSettings MakeSettings(DatabaseEntry _data, Database _db, string _categoryKey);
        iComponentSettings DuplicateSettings(iComponentSettings _settings, DatabaseEntry _entry);
        void RemoveSettings(iComponentSettings _settings);
    }
}
