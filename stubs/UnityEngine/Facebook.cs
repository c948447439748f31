// Stands in for the Facebook SDK for Unity (Facebook.FB, FBResult, HttpMethod, the delegates) and its bundled
// MiniJSON parser (Facebook.MiniJSON.Json, which hands the parsing on to System.Text.Json). The user who logs in
// is the one whose first name the environment variable JEWELIFE_FACEBOOK_NAME gives; when it is unset or empty the
// login is refused. Answers come on a later frame (Host.Later); every call is reported ("facebook: ..." lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    public delegate void InitDelegate();

    public delegate void FacebookDelegate(FBResult result);

    public class FBResult : IDisposable
    {
        internal FBResult(string text, string error = null)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; private set; }

        public string Error { get; private set; }

        public void Dispose()
        {
        }
    }

    public static class FB
    {
        private const string Prefix = "facebook: ";

        private static bool initialized;
        private static string userName;      // the logged-in user's first name; null when nobody is logged in

        public static bool IsLoggedIn => userName != null;

        /// <summary>Not part of the SDK: logs out and forgets Init (a new process; tests).</summary>
        public static void Reset()
        {
            initialized = false;
            userName = null;
        }

        public static void Init(InitDelegate onInitComplete)
        {
            initialized = true;
            Host.Report(Prefix + "init");
            if (onInitComplete != null) Host.Later(() => onInitComplete());
        }

        public static void ActivateApp()
        {
            CheckInitialized();
            Host.Report(Prefix + "activateApp");
        }

        public static void Login(string scope, FacebookDelegate callback)
        {
            CheckInitialized();
            string name = Environment.GetEnvironmentVariable("JEWELIFE_FACEBOOK_NAME");
            if (string.IsNullOrEmpty(name))
            {
                Host.Report(Prefix + "login refused");
                Answer(callback, () => new FBResult("{\"is_logged_in\":false}", "login refused"));
                return;
            }

            Host.Report(Prefix + "login " + name);
            Answer(callback, () =>
            {
                userName = name;
                return new FBResult("{\"is_logged_in\":true}");
            });
        }

        public static void Logout()
        {
            CheckInitialized();
            userName = null;
            Host.Report(Prefix + "logout");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate callback = null,
                               Dictionary<string, string> formData = null)
        {
            CheckInitialized();
            string path = "/" + (query ?? "").TrimStart('/');
            string call = method + " " + path;

            if (path == "/me?fields=first_name" && method == HttpMethod.GET)
            {
                if (!IsLoggedIn)
                {
                    Refuse(call, callback);
                    return;
                }
                string name = userName;
                Host.Report(Prefix + call + " -> " + name);
                Answer(callback, () => new FBResult(JsonSerializer.Serialize(new Dictionary<string, string> { { "first_name", name } })));
            }
            else if (path == "/me/scores" && method == HttpMethod.POST)
            {
                if (!IsLoggedIn)
                {
                    Host.Report(Prefix + "score not posted (not logged in)");
                    Answer(callback, () => new FBResult(null, "not logged in"));
                    return;
                }
                if (formData == null || !formData.TryGetValue("score", out string text)
                    || !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long score))
                {
                    Host.Report(Prefix + "score not posted (no score)");
                    Answer(callback, () => new FBResult(null, "(#100) score is required"));
                    return;
                }
                Host.Report(Prefix + "score posted " + score.ToString(CultureInfo.InvariantCulture));
                Answer(callback, () => new FBResult("{\"success\":true}"));
            }
            else
            {
                Host.Report(Prefix + call + " unsupported");
                Answer(callback, () => new FBResult(null, "unsupported request: " + call));
            }
        }

        private static void Refuse(string call, FacebookDelegate callback)
        {
            Host.Report(Prefix + call + " refused (not logged in)");
            Answer(callback, () => new FBResult(null, "not logged in"));
        }

        // The SDK's answer on a later frame: the state changes when the answer arrives, then the callback runs.
        private static void Answer(FacebookDelegate callback, Func<FBResult> result)
        {
            Host.Later(() =>
            {
                FBResult answer = result();
                callback?.Invoke(answer);
            });
        }

        private static void CheckInitialized()
        {
            if (!initialized)
            {
                throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
            }
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Objects as Dictionary&lt;string, object&gt; and strings (the game reads one object of strings);
        /// null for any other value, and for null or malformed text (as MiniJSON).</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return Convert(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = Convert(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.String:
                    return element.GetString();
                default:
                    return null;
            }
        }
    }
}
