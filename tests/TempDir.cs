/*
 * Makes a new, uniquely named folder under the system temp path on each call; nothing removes it.
 */
using System;
using System.IO;

namespace DravaVia.Launcher.Tests
{
    internal static class TempDir
    {
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dravavia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
