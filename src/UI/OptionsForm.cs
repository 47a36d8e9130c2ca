/*
 * A dialog that shows and edits the resolution, windowed mode, and sound and music volume stored
 * in a GameConfig. The constructor reads the current values from the Window and Audio sections
 * into the controls. Save writes them back and then calls GameConfig.Save, so the file changes
 * only when SALVAR is pressed. The repair button closes the dialog with RepairRequested set, and
 * the caller acts on it after the dialog returns. Theme.Load must already have run, because every
 * font here comes from its families.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DravaVia.Launcher.Core;

namespace DravaVia.Launcher.UI
{
    internal sealed class OptionsForm : Form
    {
        private static readonly string[] Resolutions = { "800x600", "1024x768", "1280x720", "1280x1024", "1366x768", "1600x900", "1920x1080", "2560x1440" };
        private readonly GameConfig config;
        private readonly ComboBox resolution = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox windowed = new CheckBox { Text = "Modo janela" };
        private readonly TrackBar sound = new TrackBar { Minimum = 0, Maximum = 10, TickStyle = TickStyle.None };
        private readonly TrackBar music = new TrackBar { Minimum = 0, Maximum = 10, TickStyle = TickStyle.None };

        /// <summary>
        /// True only when the dialog was closed through the repair button.
        /// </summary>
        public bool RepairRequested { get; private set; }

        public OptionsForm(GameConfig config, bool updating)
        {
            this.config = config;
            Text = "Opções · DravaVia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            ClientSize = new System.Drawing.Size(380, 340);
            BackColor = Theme.Bg;
            ForeColor = Theme.Text;
            Font = Theme.Font(Theme.BodyMedium, 16F);
            // The icon comes from an embedded resource stream, which is disposed once the Icon is
            // built.
            using (var stream = Theme.Resource("DravaVia.ico")) Icon = new System.Drawing.Icon(stream);

            Label("OPÇÕES DO JOGO", 20, 16, Theme.Font(Theme.Display, 18F), Theme.Gold);
            Label("RESOLUÇÃO", 20, 64);
            Place(resolution, 150, 60, 210);
            // Built from the stored width and height, defaulting to 1280 and 720, which gives
            // "1280x720".
            var current = config.GetInt("Window", "Width", 1280) + "x" + config.GetInt("Window", "Height", 720);
            // A size that is not a preset, such as 1440x900, is appended to the list so it can
            // still be shown and selected.
            var items = Array.Exists(Resolutions, r => r == current) ? Resolutions : Resolutions.Concat(new[] { current }).ToArray();
            resolution.Items.AddRange(items);
            resolution.SelectedItem = current;

            Place(windowed, 150, 100, 210);
            // A missing Windowed key counts as 1, so the box starts checked.
            windowed.Checked = config.GetInt("Window", "Windowed", 1) == 1;
            Label("SOM", 20, 144);
            Place(sound, 150, 140, 210);
            // Forces the stored volume into the trackbar's 0..10 range: 12 becomes 10 and -3
            // becomes 0, since an out-of-range Value would throw.
            sound.Value = Clamp(config.GetInt("Audio", "SoundVolume", 5));
            Label("MÚSICA", 20, 188);
            Place(music, 150, 184, 210);
            music.Value = Clamp(config.GetInt("Audio", "MusicVolume", 5));

            var repair = Button("REPARAR ARQUIVOS", 20, 236, 340, false);
            // While an update is running, repair is disabled.
            repair.Enabled = !updating;
            repair.Click += (_, __) => { RepairRequested = true; Close(); };
            var save = Button("SALVAR", 20, 284, 164, true);
            save.Click += (_, __) => { Save(); Close(); };
            var cancel = Button("CANCELAR", 196, 284, 164, false);
            cancel.Click += (_, __) => Close();
            // Enter triggers save and Esc triggers cancel.
            AcceptButton = save;
            CancelButton = cancel;
        }

        private void Save()
        {
            // Items have the form "WxH", so the split yields width and then height; with no
            // selection it falls back to "1280x720".
            var parts = (resolution.SelectedItem as string ?? "1280x720").Split('x');
            config.Set("Window", "Width", parts[0]);
            config.Set("Window", "Height", parts[1]);
            config.Set("Window", "Windowed", windowed.Checked ? "1" : "0");
            config.Set("Audio", "SoundVolume", sound.Value.ToString());
            config.Set("Audio", "MusicVolume", music.Value.ToString());
            // Only at this point do the new values reach disk; cancelling never calls Set, so the
            // in-memory config is also unchanged.
            config.Save();
        }

        private static int Clamp(int v) { return Math.Max(0, Math.Min(10, v)); }

        private Label Label(string text, int x, int y, System.Drawing.Font font = null, System.Drawing.Color? color = null)
        {
            // Uses the muted colour and the 14 px body font unless the caller passes others.
            var l = new Label { Text = text, AutoSize = true, Location = new System.Drawing.Point(x, y), ForeColor = color ?? Theme.Muted, Font = font ?? Theme.Font(Theme.Body, 14F), BackColor = System.Drawing.Color.Transparent };
            Controls.Add(l);
            return l;
        }

        private void Place(Control control, int x, int y, int width)
        {
            control.Location = new System.Drawing.Point(x, y);
            control.Width = width;
            control.BackColor = Theme.Bg;
            control.ForeColor = Theme.Text;
            var combo = control as ComboBox;
            // Combo boxes get the darker input background instead of the form background.
            if (combo != null) { combo.FlatStyle = FlatStyle.Flat; combo.BackColor = Theme.Input; }
            var check = control as CheckBox;
            if (check != null) { check.FlatStyle = FlatStyle.Flat; }
            Controls.Add(control);
        }

        private Button Button(string text, int x, int y, int width, bool primary)
        {
            var b = new Button
            {
                Text = text,
                Location = new System.Drawing.Point(x, y),
                Size = new System.Drawing.Size(width, 38),
                FlatStyle = FlatStyle.Flat,
                BackColor = primary ? Theme.Accent : Theme.Bg,
                ForeColor = primary ? Theme.Dark : Theme.Gold,
                Font = Theme.Font(Theme.BodyBold, 14F),
                Cursor = Cursors.Hand
            };
            b.FlatAppearance.BorderColor = primary ? Theme.GoldBright : Theme.Bronze;
            // On hover, a primary button turns a lighter amber and a secondary button turns the
            // panel hover colour.
            b.FlatAppearance.MouseOverBackColor = primary ? System.Drawing.ColorTranslator.FromHtml("#d99d45") : Theme.PanelHover;
            Controls.Add(b);
            return b;
        }
    }
}
