using System;

namespace Mimenia.SDK.Networking
{
    public static class ServerConfig
    {
        public static string uServer = Environment.GetEnvironmentVariable("MIMENIA_SERVER") ?? "http://127.0.0.1:8380/";
        public static string uProfile = "profile";
        public static string Sole = "m1m3n1a";
    }
}
