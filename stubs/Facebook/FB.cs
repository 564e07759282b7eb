// Stand-in for the Facebook SDK for Unity (Facebook.Unity). It replaces the SDK's sign-in: it is never
// logged in unless a test sets a user with FBTestUser.Set; otherwise every login answers Cancelled.
// Graph calls, app requests and feed shares are answered locally from that user and recorded.
using System;
using System.Collections.Generic;
using System.Text;

namespace Facebook.Unity
{
    /// <summary>
    /// Every call is answered synchronously inside the call itself. FBTestUser holds the one fake
    /// account, and LogIn turns it into AccessToken.CurrentAccessToken, on which IsLoggedIn and the
    /// Graph, request and share calls depend. Pair writes the JSON text of each RawResult, escaping
    /// quotes, backslashes and control characters.
    /// </summary>
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = new List<string>(permissions);
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public string RequestID { get; set; }
        public string PostId { get; set; }
    }

    public static class FBTestUser
    {
        public static List<string> Shares = new List<string>();
        public static List<string> Invites = new List<string>();

        internal static string UserId;
        internal static string Name;
        internal static List<KeyValuePair<string, string>> Friends = new List<KeyValuePair<string, string>>();

        // Makes logins succeed as this user; friends are (id, name) pairs.
        public static void Set(string userId, string name, params (string id, string name)[] friends)
        {
            UserId = userId;
            Name = name;
            Friends.Clear();
            foreach ((string id, string name) friend in friends)
            {
                Friends.Add(new KeyValuePair<string, string>(friend.id, friend.name));
            }
        }

        public static void Clear()
        {
            UserId = null;
            Name = null;
            Friends.Clear();
            Shares.Clear();
            Invites.Clear();
            AccessToken.CurrentAccessToken = null;
        }
    }

    public static class FB
    {
        private static int s_counter;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static string AppId
        {
            // This is always "0" here, whereas the SDK gives the app id from its settings.
            get { return "0"; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Result result = new Result();
            // Only the path before any query string counts, with a trailing slash dropped, and
            // only three GET paths are answered. The real Graph API serves far more, but here
            // every other call comes back as an Error.
            string path = query.Split('?')[0].TrimEnd('/');
            if (!IsLoggedIn)
            {
                result.Error = "Not logged in";
            }
            else if (method == HttpMethod.GET && path == "/me")
            {
                result.RawResult = "{" + Pair("id", FBTestUser.UserId) + "," + Pair("name", FBTestUser.Name) + "}";
            }
            else if (method == HttpMethod.GET && path == "/me/friends")
            {
                List<string> entries = new List<string>();
                foreach (KeyValuePair<string, string> friend in FBTestUser.Friends)
                {
                    entries.Add("{" + Pair("name", friend.Value) + "," + Pair("id", friend.Key) + "}");
                }
                result.RawResult = "{\"data\":[" + string.Join(",", entries) + "]}";
            }
            else if (method == HttpMethod.GET && path == "/me/permissions")
            {
                List<string> entries = new List<string>();
                foreach (string permission in AccessToken.CurrentAccessToken.Permissions)
                {
                    // Every permission asked for at login is reported as granted, whereas with the
                    // real SDK a user can decline some of them.
                    entries.Add("{" + Pair("permission", permission) + "," + Pair("status", "granted") + "}");
                }
                result.RawResult = "{\"data\":[" + string.Join(",", entries) + "]}";
            }
            else
            {
                result.Error = "Unsupported Graph call: " + method + " " + query;
            }
            Answer(callback, result);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Result result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = "Not logged in";
            }
            else
            {
                FBTestUser.Invites.Add(message);
                result.RequestID = "request" + (++s_counter);
                result.RawResult = "{" + Pair("request", result.RequestID) + "}";
            }
            Answer(callback, result);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Result result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = "Not logged in";
            }
            else
            {
                // No dialog opens: the share is accepted at once and only recorded in
                // FBTestUser.Shares, whereas the SDK shows a share dialog the user can cancel.
                FBTestUser.Shares.Add(linkName + " | " + linkCaption + " | " + link + " | " + picture);
                result.PostId = FBTestUser.UserId + "_" + (++s_counter);
                result.RawResult = "{" + Pair("id", result.PostId) + "}";
            }
            Answer(callback, result);
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Result result = new Result();
            if (FBTestUser.UserId == null)
            {
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
            }
            else
            {
                // The token is the user's id: the server stand-in, which cannot ask Facebook, takes it as the account.
                AccessToken token = new AccessToken(FBTestUser.UserId, FBTestUser.UserId, permissions ?? new string[0]);
                AccessToken.CurrentAccessToken = token;
                result.AccessToken = token;
                result.RawResult = "{" + Pair("user_id", token.UserId) + "," + Pair("access_token", token.TokenString) + "}";
            }
            Answer(callback, result);
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                callback(result);
            }
        }

        private static string Pair(string key, string value)
        {
            StringBuilder text = new StringBuilder("\"" + key + "\":\"");
            foreach (char c in value ?? string.Empty)
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    text.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }
    }
}
