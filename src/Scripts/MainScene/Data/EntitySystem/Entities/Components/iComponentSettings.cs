/*
 * Settings a component keeps per database entry and category, with drawer and unique-settings
 * flags and editor GUI hooks.
 */
namespace Mimenia.SDK.Entities
{
    public interface iComponentSettings
    {
        iComponent Owner { get; }
        DatabaseEntry Data { get; }
        bool GotDrawer { get; }
        bool GotUniqueSettings { get; set; }
        bool AllowUniqueSettings { get; }
        string GetCategory();
        void Init(iComponent _owner, DatabaseEntry _data, string _categoryKey);
        void Destroy();
        void OnGUIChanged();
        void OnDatabaseGUI();
        void OnCategoryGUI();
    }
}
