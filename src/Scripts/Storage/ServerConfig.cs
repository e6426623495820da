/*
 * Mutable static server settings: the base URL comes from MIMENIA_SERVER, otherwise from a
 * localhost port from 18000 to 19999 picked by process id.
 */
using System;

namespace Mimenia.SDK.Networking
{
    public static class ServerConfig
    {
        public static string uServer = Environment.GetEnvironmentVariable("MIMENIA_SERVER") ?? "http://127.0.0.1:" + (18000 + Environment.ProcessId % 2000) + "/";
        public static string uProfile = "profile";
        public static string Sole = "m1m3n1a";
    }
}
