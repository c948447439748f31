// Stands in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject) and for the Java side behind it:
// the UnityPlayer activity and its two controllers, "gameServicesController" (Google Play Games: sign-in,
// achievements, leaderboards) and "billingController" (Google Play in-app billing), one instance each for the
// process. As the Java side does, they answer by UnitySendMessage to the object "MainModel" on a later frame.
// Every call is reported through Host.Report ("google play: ..." and "billing: ..." lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// Unlike Unity's AndroidJavaObject, whose public constructor creates a Java object from a
        /// class name and arguments, this stub can only be built inside the stub, so game code gets
        /// instances only through fields and statics.
        /// </summary>
        internal AndroidJavaObject()
        {
        }

        // The stand-in's Java objects live as long as the process: there is no reference to release.
        public void Dispose()
        {
        }

        public T Get<T>(string fieldName)
        {
            return Convert<T>(GetField(fieldName), "field " + fieldName);
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args ?? Array.Empty<object>());
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, args ?? Array.Empty<object>()), "method " + methodName);
        }

        internal virtual object GetField(string name)
        {
            throw NoSuch("field", name);
        }

        internal virtual object Invoke(string method, object[] args)
        {
            throw NoSuch("method", method);
        }

        /// <summary>
        /// Unity reports a missing Java field or method as an AndroidJavaException; this stub
        /// throws an InvalidOperationException instead, and only names the Java error in its
        /// message.
        /// </summary>
        internal Exception NoSuch(string what, string name)
        {
            return new InvalidOperationException("java.lang.NoSuch" + (what == "field" ? "Field" : "Method") + "Error: "
                                                 + GetType().Name + " has no " + what + " " + name);
        }

        internal static T Convert<T>(object value, string what)
        {
            if (value is T t) return t;
            if (value == null && default(T) == null) return default;
            throw new InvalidCastException(what + " gives " + (value?.GetType().Name ?? "nothing") + ", not " + typeof(T).Name);
        }

        // The arguments must fit the Java method's signature exactly (String, int, long: no widening, as in Unity's
        // JNI); none of these methods takes a null.
        internal static void Signature(string method, object[] args, params Type[] types)
        {
            if (args.Length != types.Length
                || args.Where((arg, i) => arg?.GetType() != types[i]).Any())
            {
                throw new InvalidOperationException("java.lang.NoSuchMethodError: " + method + "("
                    + string.Join(", ", args.Select(a => a?.GetType().Name ?? "null")) + ")");
            }
        }

        // The Java side's UnityPlayer.UnitySendMessage("MainModel", callback, arg).
        internal static void SendToMainModel(string callback, string arg)
        {
            GameObject target = GameObject.Find("MainModel");
            if (target == null)
            {
                Debug.LogWarning("SendMessage: object MainModel not found! (" + callback + ")");
                return;
            }
            target.SendMessage(callback, arg);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        private const string UnityPlayer = "com.unity3d.player.UnityPlayer";

        /// <summary>
        /// Only the UnityPlayer class can be opened here, and any other name throws an
        /// InvalidOperationException. Unity looks any class name up through JNI and throws an
        /// AndroidJavaException only when the Java side lacks that class.
        /// </summary>
        public AndroidJavaClass(string className)
        {
            if (className != UnityPlayer)
            {
                throw new InvalidOperationException("java.lang.ClassNotFoundException: " + className);
            }
        }

        /// <summary>
        /// Only the static field "currentActivity" is answered, with the one shared activity
        /// object. Unity reads any static field of the Java class through JNI.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            if (fieldName != "currentActivity") throw NoSuch("field", fieldName);
            return Convert<T>(JavaActivity.Instance, "field " + fieldName);
        }
    }

    // The game's activity: its two controller fields.
    internal sealed class JavaActivity : AndroidJavaObject
    {
        internal static readonly JavaActivity Instance = new JavaActivity();

        internal override object GetField(string name)
        {
            switch (name)
            {
                case "gameServicesController": return JavaGameServicesController.Instance;
                case "billingController": return JavaBillingController.Instance;
                default: throw NoSuch("field", name);
            }
        }
    }

    /// <summary>The Java side's Google Play Games controller (the activity's "gameServicesController").</summary>
    public sealed class JavaGameServicesController : AndroidJavaObject
    {
        internal static readonly JavaGameServicesController Instance = new JavaGameServicesController();

        private const string Prefix = "google play: ";

        private sealed class Achievement
        {
            public bool Unlocked;
            public int Steps;
        }

        private bool signedIn;
        private readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
        private readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();

        private JavaGameServicesController()
        {
        }

        /// <summary>Not part of the Java side: forgets the sign-in, achievements and scores (a new process; tests).</summary>
        public static void Reset()
        {
            Instance.signedIn = false;
            Instance.achievements.Clear();
            Instance.bestScores.Clear();
        }

        internal override object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "connectUser":
                    Signature(method, args);
                    Connect();
                    return null;
                case "disconnectUser":
                    Signature(method, args);
                    signedIn = false;
                    Host.Report(Prefix + "disconnectUser");
                    return null;
                case "isSignedIn":
                    Signature(method, args);
                    Host.Report(Prefix + "isSignedIn " + (signedIn ? "true" : "false"));
                    return signedIn;
                case "showAchievements":
                    Signature(method, args);
                    if (Ignored(method)) return null;
                    Host.Report(Prefix + "showAchievements: " + List(achievements.OrderBy(a => a.Key, StringComparer.Ordinal)
                        .Select(a => a.Key + (a.Value.Unlocked ? " unlocked" : "") + (a.Value.Unlocked && a.Value.Steps > 0 ? "," : "")
                                     + (a.Value.Steps > 0 ? " " + a.Value.Steps + " steps" : ""))));
                    return null;
                case "showLeaderboards":
                    Signature(method, args);
                    if (Ignored(method)) return null;
                    Host.Report(Prefix + "showLeaderboards: " + List(bestScores.OrderBy(s => s.Key, StringComparer.Ordinal)
                        .Select(s => s.Key + " " + s.Value.ToString(CultureInfo.InvariantCulture))));
                    return null;
                case "unlockAchievement":
                {
                    Signature(method, args, typeof(string));
                    string id = (string)args[0];
                    if (Ignored(method + " " + id)) return null;
                    GetAchievement(id).Unlocked = true;
                    Host.Report(Prefix + "unlockAchievement " + id);
                    return null;
                }
                case "incrementAchievement":
                {
                    Signature(method, args, typeof(string), typeof(int));
                    string id = (string)args[0];
                    int steps = (int)args[1];
                    if (Ignored(method + " " + id + " +" + steps)) return null;
                    Achievement achievement = GetAchievement(id);
                    achievement.Steps += steps;
                    Host.Report(Prefix + "incrementAchievement " + id + " +" + steps + " (total " + achievement.Steps + ")");
                    return null;
                }
                case "saveScore":
                {
                    Signature(method, args, typeof(string), typeof(long));
                    string id = (string)args[0];
                    long score = (long)args[1];
                    string text = score.ToString(CultureInfo.InvariantCulture);
                    if (Ignored(method + " " + id + " " + text)) return null;
                    if (!bestScores.TryGetValue(id, out long best) || score > best) bestScores[id] = best = score;
                    Host.Report(Prefix + "saveScore " + id + " " + text + " (best " + best.ToString(CultureInfo.InvariantCulture) + ")");
                    return null;
                }
                default:
                    throw NoSuch("method", method);
            }
        }

        private void Connect()
        {
            bool refused = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("JEWELIFE_GOOGLE_REFUSE"));
            Host.Report(Prefix + "connectUser" + (refused ? " refused" : ""));
            Host.Later(() =>
            {
                if (!refused) signedIn = true;
                SendToMainModel(refused ? "GameServicesSignInFailed" : "GameServicesSignInSucceeded", "");
            });
        }

        private bool Ignored(string call)
        {
            if (signedIn) return false;
            Host.Report(Prefix + call + " ignored (not signed in)");
            return true;
        }

        private Achievement GetAchievement(string id)
        {
            if (!achievements.TryGetValue(id, out Achievement achievement))
            {
                achievements[id] = achievement = new Achievement();
            }
            return achievement;
        }

        private static string List(IEnumerable<string> items)
        {
            string text = string.Join("; ", items);
            return text.Length > 0 ? text : "none";
        }
    }

    /// <summary>The Java side's Google Play billing controller (the activity's "billingController").
    /// It never takes a payment: every purchase answers unpaid.</summary>
    public sealed class JavaBillingController : AndroidJavaObject
    {
        internal static readonly JavaBillingController Instance = new JavaBillingController();

        private const string Prefix = "billing: ";

        // The store's items: id -> price.
        private static readonly Dictionary<string, string> Prices = new Dictionary<string, string>
        {
            { "turn_off_ads", "0.99" },
            { "fill_treasury", "3.99" },
        };

        private bool initialized;
        private readonly HashSet<string> owned = new HashSet<string>();

        private JavaBillingController()
        {
        }

        /// <summary>For tests only: the store reports the item as owned by the player from now on
        /// (until <see cref="Reset"/>). Nothing in the game, the player or the environment calls this.</summary>
        public static void MarkOwnedForTest(string id)
        {
            if (!Prices.ContainsKey(id)) throw new ArgumentException("no such item: " + id, nameof(id));
            Instance.owned.Add(id);
        }

        /// <summary>Not part of the Java side: forgets the initialization and every owned item (a new process; tests).</summary>
        public static void Reset()
        {
            Instance.initialized = false;
            Instance.owned.Clear();
        }

        internal override object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "initialize":
                    Signature(method, args);
                    initialized = true;
                    Host.Report(Prefix + "initialize");
                    return null;
                case "requestItems":
                {
                    Signature(method, args, typeof(string));
                    string ids = (string)args[0];
                    string result = initialized
                        ? "true" + string.Concat(ids.Split(',').Select(id => id.Trim()).Where(Prices.ContainsKey)
                            .Select(id => ";" + id + ":" + Prices[id] + ":" + (owned.Contains(id) ? "true" : "false")))
                        : "false";
                    Host.Report(Prefix + "requestItems " + ids + " -> " + result);
                    Host.Later(() => SendToMainModel("OnBillingItemsResult", result));
                    return null;
                }
                case "buyItem":
                {
                    Signature(method, args, typeof(string));
                    string id = (string)args[0];
                    Host.Report(Prefix + "buyItem " + id + " -> not paid");
                    Host.Later(() => SendToMainModel("OnBillingBuyResult", "false;" + id));
                    return null;
                }
                default:
                    throw NoSuch("method", method);
            }
        }
    }
}
