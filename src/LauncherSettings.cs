using System;
using System.IO;
using System.Linq;

namespace DravaVia.Launcher
{
    // Optional launcher.ini in the client folder wins over the default, so the manifest
    // host can change without shipping a new build. Without one the baked-in base URL is used.
    internal static class LauncherSettings
    {
        private const string DefaultBaseUrl = "https://launcher.example/";

        // IP mirror of the manifest, used when the domain cannot be reached.
        public const string FallbackBaseUrl = "http://203.0.113.10/";

        public static string BaseUrl(string clientDir)
        {
            var ini = Path.Combine(clientDir, "launcher.ini");
            if (File.Exists(ini))
            {
                var line = File.ReadAllLines(ini)
                    .FirstOrDefault(l => l.Trim().StartsWith("BaseUrl=", StringComparison.OrdinalIgnoreCase));
                var value = line?.Substring(line.IndexOf('=') + 1).Trim();
                if (Uri.TryCreate(value, UriKind.Absolute, out var uri) &&
                    (uri.Scheme == "http" || uri.Scheme == "https"))
                    return uri.ToString();
            }
            return DefaultBaseUrl;
        }
    }
}
