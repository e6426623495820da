using Object = UnityEngine.Object;

namespace Mimenia.SDK.Entities
{
    // asset-database helpers: they work in the editor only, so a player build finds nothing and changes nothing
    public static class EditorTools
    {
        public static T FindOfType<T>(Object _context) where T : Object
        {
            return null;
        }

        public static T[] FindOfTypeAll<T>(Object _context) where T : Object
        {
            return new T[0];
        }

        public static void SetDirtySafe(Object _object) { }

        public static void AddObjectToAsset(Object _object, Object _asset) { }
    }
}
