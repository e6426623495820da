// Stand-in for Unity UI Extensions: the namespace that scripts import; nothing is used from it.
namespace UnityEngine.UI.Extensions
{
    static class Empty { }
}
