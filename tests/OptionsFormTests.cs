/*
 * Drives OptionsForm against a config.ini written for each test, finding controls by type and
 * buttons by caption. The save test reads the shown values, changes them and checks what
 * GameConfig loads back. The repair test checks that repair sets RepairRequested without writing
 * the config, and that the button is disabled when the form is created busy.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DravaVia.Launcher.Core;
using DravaVia.Launcher.UI;
using Xunit;

namespace DravaVia.Launcher.Tests
{
    // The dialog is shown with Show(), so PerformClick works without a message loop; it needs an
    // X display.
    public class OptionsFormTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder and config.
        /// </summary>
        private readonly string dir = TempDir.Create();

        public OptionsFormTests()
        {
            Theme.Load();
            File.WriteAllLines(Path.Combine(dir, "config.ini"), new[]
            {
                "[Window]", "Width=1024", "Height=768", "Windowed=0", "[Audio]", "SoundVolume=15", "MusicVolume=3"
            });
        }

        [Fact]
        public void ShowsConfigAndSaveWritesItBack()
        {
            using (var form = new OptionsForm(GameConfig.Load(dir), false))
            {
                form.Show();
                var resolution = Find<ComboBox>(form).Single();
                var windowed = Find<CheckBox>(form).Single();
                var sliders = Find<TrackBar>(form).ToArray();
                Assert.Equal("1024x768", resolution.SelectedItem);
                Assert.False(windowed.Checked);
                // SoundVolume=15 is shown as 10, the sliders come in the order sound then music,
                // and saving later writes that 10 back.
                Assert.Equal(new[] { 10, 3 }, sliders.Select(s => s.Value));

                resolution.SelectedItem = "1920x1080";
                windowed.Checked = true;
                sliders[1].Value = 7;
                Button(form, "SALVAR").PerformClick();
            }

            var config = GameConfig.Load(dir);
            Assert.Equal("1920", config.Get("Window", "Width"));
            Assert.Equal("1080", config.Get("Window", "Height"));
            Assert.Equal("1", config.Get("Window", "Windowed"));
            Assert.Equal("10", config.Get("Audio", "SoundVolume"));
            Assert.Equal("7", config.Get("Audio", "MusicVolume"));
        }

        [Fact]
        public void RepairRequestsAFullCheckWithoutSavingAndIsOffWhileUpdating()
        {
            // Not shown; Enabled is read straight after construction.
            using (var busy = new OptionsForm(GameConfig.Load(dir), true))
                Assert.False(Button(busy, "REPARAR ARQUIVOS").Enabled);

            using (var form = new OptionsForm(GameConfig.Load(dir), false))
            {
                form.Show();
                // Changed but never saved, so Windowed must still read 0 afterwards.
                Find<CheckBox>(form).Single().Checked = true;
                Button(form, "REPARAR ARQUIVOS").PerformClick();
                Assert.True(form.RepairRequested);
            }
            Assert.Equal("0", GameConfig.Load(dir).Get("Window", "Windowed"));
        }

        private static T[] Find<T>(Form form) where T : Control
        {
            return form.Controls.OfType<T>().ToArray();
        }

        private static Button Button(Form form, string text)
        {
            // Single throws if no button, or more than one, has this caption.
            return Find<Button>(form).Single(b => b.Text == text);
        }
    }
}
