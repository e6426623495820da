// Stand-in for the Facebook SDK for Unity (Facebook.Unity): offline. Nobody is logged in unless a test sets AccessToken.CurrentAccessToken; the Graph answers only what a test puts in Graph, a payment succeeds only once a test approves it; every other call answers with an error. Calls are recorded in Sent.
using System;
using System.Collections.Generic;

namespace Facebook.Unity.Canvas { internal static class __Namespace { } }

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface IGraphResult : IResult { }
    public interface ILoginResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IPayResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : IGraphResult, ILoginResult, IShareResult, IPayResult, IAppRequestResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; } = "";
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; set; }
        public string UserId { get; }
        public string TokenString { get; }
        public AccessToken(string userId, string tokenString) { UserId = userId; TokenString = tokenString; }
    }

    public static class FB
    {
        const string Offline = "Facebook is not reachable";
        public static readonly Dictionary<string, string> Graph = new Dictionary<string, string>();
        public static readonly List<string> Sent = new List<string>();

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        /// <summary>
        /// Calls the callback at once, inside Init; the Facebook SDK invokes it only after
        /// initialization has finished.
        /// </summary>
        public static void Init(InitDelegate onInitComplete) { onInitComplete?.Invoke(); }
        public static void LogOut() { AccessToken.CurrentAccessToken = null; }
        /// <summary>
        /// Permissions are ignored and no login dialog appears, so login succeeds only when a token
        /// was set beforehand.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) { Login(callback); }
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) { Login(callback); }
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Sent.Add(method + " " + query);
            // Only the part of the query before '?' is matched, and a hit returns RawResult with
            // an empty ResultDictionary, whereas the Facebook SDK fills ResultDictionary from the
            // parsed JSON.
            if (IsLoggedIn && Graph.TryGetValue(query.Split('?')[0], out var answer)) callback?.Invoke(new Result { RawResult = answer });
            else Fail(callback);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) { Sent.Add("AppRequest " + message); Fail(callback); }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null) { Sent.Add("ShareLink " + contentTitle); Fail(callback); }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null) { Sent.Add("FeedShare " + toId); Fail(callback); }

        public static class Canvas
        {
            // no payment is made unless a test approves the next one with a purchase token
            public static string Approved;

            public static void PayWithProductId(string productId, string action, int? quantity, string requestId, FacebookDelegate<IPayResult> callback)
            {
                Sent.Add("Pay " + productId);
                if (Approved == null) { Fail(callback); return; }
                var result = new Result();
                result.ResultDictionary["product_id"] = productId;
                result.ResultDictionary["purchase_token"] = Approved;
                Approved = null;
                callback?.Invoke(result);
            }
        }

        static void Login(FacebookDelegate<ILoginResult> callback) { callback?.Invoke(new Result { Error = IsLoggedIn ? null : Offline }); }
        static void Fail<T>(FacebookDelegate<T> callback) where T : IResult { callback?.Invoke((T)(IResult)new Result { Error = Offline }); }
    }
}
