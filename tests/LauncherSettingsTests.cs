/*
 * Checks how LauncherSettings reads the base and mirror URLs from launcher.ini. Values may appear
 * in any order with surrounding spaces, and anything that is not an http URL gives the default
 * instead.
 */
using System.IO;
using Xunit;

namespace DravaVia.Launcher.Tests
{
    public class LauncherSettingsTests
    {
        [Fact]
        public void LauncherIniUrlsWinOverTheDefaults()
        {
            var dir = TempDir.Create();
            // The keys are out of order and padded with spaces, and both must still be read.
            File.WriteAllLines(Path.Combine(dir, "launcher.ini"), new[] { "FallbackBaseUrl=http://127.0.0.1:8081/", " BaseUrl=http://127.0.0.1:8080/feed/ " });

            Assert.Equal("http://127.0.0.1:8080/feed/", LauncherSettings.BaseUrl(dir));
            Assert.Equal("http://127.0.0.1:8081/", LauncherSettings.FallbackBaseUrl(dir));
        }

        [Fact]
        public void ValueThatIsNotAnHttpUrlFallsBackToTheDefault()
        {
            var dir = TempDir.Create();
            File.WriteAllLines(Path.Combine(dir, "launcher.ini"), new[] { "BaseUrl=ftp://127.0.0.1/", "FallbackBaseUrl=not a url" });

            Assert.Equal("https://launcher.example/", LauncherSettings.BaseUrl(dir));
            Assert.Equal(LauncherSettings.DefaultFallbackBaseUrl, LauncherSettings.FallbackBaseUrl(dir));
        }
    }
}
