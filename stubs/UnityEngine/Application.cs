// Stand-in for the Unity engine: the application, its platform and language, and Game Center (Social).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        ChineseSimplified,
        ChineseTraditional
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }

        public static string bundleIdentifier => Environment.GetEnvironmentVariable("UNITY_BUNDLE_ID") ?? "";

        // Env UNITY_PLATFORM, LinuxPlayer when unset or unknown.
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), true, out RuntimePlatform platform)
            && Enum.IsDefined(platform) ? platform : RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage =>
            (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("zh", StringComparison.Ordinal) ? SystemLanguage.Chinese : SystemLanguage.English;

        /// <summary>
        /// Only prints the link, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[browser] " + url);
    }

    public class LocalUser
    {
        public bool authenticated { get; internal set; }

        /// <summary>
        /// Succeeds at once and synchronously, unlike Unity, where sign-in goes through the
        /// platform and can report failure.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.WriteLine("[gamecenter] signed in");
            callback?.Invoke(true);
        }
    }

    public static class Social
    {
        static readonly SortedDictionary<string, long> _best = new SortedDictionary<string, long>(StringComparer.Ordinal);

        public static LocalUser localUser { get; private set; } = new LocalUser();

        // Keeps the best score of each board.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            long best;
            if (!_best.TryGetValue(board, out best) || score > best)
            {
                _best[board] = score;
            }
            Console.WriteLine("[gamecenter] " + board + " " + score);
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("[gamecenter] leaderboards: " + string.Join(", ", _best.Select(p => p.Key + "=" + p.Value)));
        }

        internal static void Reset()
        {
            _best.Clear();
            localUser = new LocalUser();
        }
    }
}
