/*
 * Banner content server URL. It comes from an environment variable when that is set, otherwise
 * from the main server's "content/" path.
 */
namespace Mimenia.SDK.BannerRouter
{
    public static class BannerRouterConfig
    {
        public static readonly string serverURL = System.Environment.GetEnvironmentVariable("MIMENIA_CONTENT") ?? Networking.ServerConfig.uServer + "content/";
        public static readonly string folderName = "twist";
    }
}
