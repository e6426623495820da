// Stand-in for UnityEngine (Unity engine API): device information, the Android bridge of a device with no other apps, network status, GUI and gizmo calls that draw nothing.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        /// <summary>
        /// These are writable fields with fixed values in this stub, whereas Unity exposes them as
        /// read-only properties filled from the device.
        /// </summary>
        public static string deviceModel = "Stand-in Phone";
        public static string deviceName = "stand-in";
        public static DeviceType deviceType = DeviceType.Handheld;
        public static string deviceUniqueIdentifier = "0000000000000000";
        public static string operatingSystem = "Android OS 9 / API-28";
        public static string processorType = "ARMv7";
        public static int processorFrequency = 2000;
        public static int systemMemorySize = 4096;
        public static int graphicsMemorySize = 1024;
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        /// <summary>
        /// Nothing is called in this stub: the result is default, or a new empty AndroidJavaObject
        /// when one is asked for, whereas Unity runs the Java method.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { return Empty<T>(); }
        public T Get<T>(string fieldName) { return Empty<T>(); }
        public T GetStatic<T>(string fieldName) { return Empty<T>(); }
        static T Empty<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPIsConnectable = 2 }

    public static class Network
    {
        public static ConnectionTesterStatus TestConnection(bool forceTest) { return ConnectionTesterStatus.Undetermined; }
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public static class GUI
    {
        public static bool changed;
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { }
}
