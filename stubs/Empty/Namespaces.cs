// Stand-in for namespaces the scripts import but use nothing from: TouchScript, Anima2D, Simple Waypoint System, DOTween, SimpleJSON, JsonFx, RSG Promise, SimplexNoise.
namespace TouchScript.Gestures { internal static class __Namespace { } }
namespace Anima2D { internal static class __Namespace { } }
namespace SWS { internal static class __Namespace { } }
namespace DG.Tweening { internal static class __Namespace { } }
namespace SimpleJSON { internal static class __Namespace { } }
namespace JsonFx.Json { internal static class __Namespace { } }
namespace RSG { internal static class __Namespace { } }
namespace SimplexNoise { internal static class __Namespace { } }
