using System;
using System.IO;
using System.Linq;

namespace DravaVia.Launcher
{
    // Optional launcher.ini in the client folder wins over the defaults, so the manifest
    // host and its mirror can change without shipping a new build. Without one the baked-in URLs are used.
    internal static class LauncherSettings
    {
        /// <summary>
        /// Used whenever launcher.ini is missing or has no valid BaseUrl line.
        /// </summary>
        private const string DefaultBaseUrl = "https://launcher.example/";

        // IP mirror of the manifest, used when the domain cannot be reached.
        public const string DefaultFallbackBaseUrl = "http://203.0.113.10/";

        public static string BaseUrl(string clientDir)
        {
            return Url(clientDir, "BaseUrl=", DefaultBaseUrl);
        }

        public static string FallbackBaseUrl(string clientDir)
        {
            return Url(clientDir, "FallbackBaseUrl=", DefaultFallbackBaseUrl);
        }

        // The first "key=" line's value, when it is an absolute http or https URL.
        private static string Url(string clientDir, string key, string fallback)
        {
            var ini = Path.Combine(clientDir, "launcher.ini");
            if (File.Exists(ini))
            {
                var line = File.ReadAllLines(ini)
                    .FirstOrDefault(l => l.Trim().StartsWith(key, StringComparison.OrdinalIgnoreCase));
                // A matched line always contains '=' because the key ends with it, so the value
                // starts right after the key. No matching line leaves value null, which TryCreate
                // rejects.
                var value = line?.Substring(line.IndexOf('=') + 1).Trim();
                // Only the first matching line is considered. If it is not an absolute http or
                // https URL, the default is used even when a later line would be valid.
                if (Uri.TryCreate(value, UriKind.Absolute, out var uri) &&
                    (uri.Scheme == "http" || uri.Scheme == "https"))
                    return uri.ToString();
            }
            return fallback;
        }
    }
}
