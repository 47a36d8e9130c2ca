/*
 * Checks GameConfig loading and editing against files in a fresh temporary folder. A missing
 * config.ini is created from its template, and Set matches section and key case-insensitively,
 * edits lines in place, and adds missing keys and sections.
 */
using System.IO;
using DravaVia.Launcher.Core;
using Xunit;

namespace DravaVia.Launcher.Tests
{
    public class GameConfigTests
    {
        [Fact]
        public void MissingConfigIsCopiedFromTemplate()
        {
            var dir = TempDir.Create();
            File.WriteAllText(Path.Combine(dir, "config.ini.template"), "[Window]\nWidth=800\n");

            Assert.Equal(800, GameConfig.Load(dir).GetInt("Window", "Width", 0));
            // Carriage returns are dropped so the check holds whichever line ending is written.
            Assert.Equal("[Window]\nWidth=800\n", File.ReadAllText(Path.Combine(dir, "config.ini")).Replace("\r", ""));
        }

        [Fact]
        public void SetRewritesInPlaceAppendsToSectionAndAddsSection()
        {
            var dir = TempDir.Create();
            var path = Path.Combine(dir, "config.ini");
            File.WriteAllLines(path, new[] { "; client settings", "[Window]", "Width = 800", "Height=600", "[Audio]", "SoundVolume=5" });

            var config = GameConfig.Load(dir);
            config.Set("window", "WIDTH", "1024");
            config.Set("Window", "Windowed", "0");
            config.Set("CONNECTION SETTINGS", "ServerIP", "127.0.0.1");
            config.Save();

            // The edited key takes the spelling passed to Set and loses its spaces, the new key
            // lands at the end of its section, and the comment line survives.
            Assert.Equal(new[] { "; client settings", "[Window]", "WIDTH=1024", "Height=600", "Windowed=0", "[Audio]", "SoundVolume=5",
                                 "[CONNECTION SETTINGS]", "ServerIP=127.0.0.1" }, File.ReadAllLines(path));
        }
    }
}
