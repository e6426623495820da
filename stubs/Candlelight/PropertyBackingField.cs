// Stand-in for Candlelight Property Backing Field: the inspector attribute and the Gizmos class an alias names; no run-time work.
namespace Candlelight
{
    public class PropertyBackingFieldAttribute : UnityEngine.PropertyAttribute
    {
        public PropertyBackingFieldAttribute(string propertyName) { }
    }

    public static class Gizmos { }
}
