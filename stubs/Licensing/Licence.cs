// Stand-in for the store's licence server, asked through the game's Android plugin: it always refuses.
namespace NativePlugin
{
    public static class Licence
    {
        public static bool Check(string packageName) { return false; }
    }
}
