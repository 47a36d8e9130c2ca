/*
 * Runs a borderless WinForms window that paints itself by hand in logical 820x540 units, scaled by
 * the DPI factor measured in OnLoad. When the form is shown, RunUpdateAsync asks the updater for
 * the manifest. If the manifest names a newer launcher, it replaces the exe, restarts and closes;
 * otherwise it brings the client files up to date and enables the start button. Progress
 * callbacks, the status timer and the error paths only set fields such as message, the fractions,
 * manifest and serverStatus, then call Invalidate, and OnPaint draws from those fields. Mouse
 * input goes through HitTest, which maps a point to a string region id; hover painting and the
 * click switch both key on those ids.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DravaVia.Launcher.Core;

namespace DravaVia.Launcher.UI
{
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Every rectangle below is in these logical units, and OnLoad multiplies the window size
        /// by the DPI scale: at 144 DPI the scale is 1.5, so the client area becomes 1230x810.
        /// </summary>
        private const int W = 820, H = 540;

        // ---- shell chrome ----
        private static readonly RectangleF MinRect = new RectangleF(W - 62, 8, 28, 24);
        /// <summary>
        /// The two window buttons sit 2 units apart at the top right, and CloseRect ends at x 816,
        /// just inside the 820-wide window.
        /// </summary>
        private static readonly RectangleF CloseRect = new RectangleF(W - 32, 8, 28, 24);

        // ---- 2x2 panel grid: news + server top, progress + actions bottom ----
        private static readonly RectangleF NewsRect = new RectangleF(20, 214, 470, 196);
        /// <summary>
        /// The status panel starts 16 units after the news panel ends (20 + 470 = 490, then 506)
        /// and ends at 800, which leaves the same 20-unit margin as on the left.
        /// </summary>
        private static readonly RectangleF StatusRect = new RectangleF(506, 214, 294, 196);
        private static readonly RectangleF StartRect = new RectangleF(600, 420, 200, 64);
        /// <summary>
        /// The three small buttons are 64 wide with 4-unit gaps (600, 668, 736), so the last one
        /// ends at 800 and lines up with the right edge of StartRect (600 + 200).
        /// </summary>
        private static readonly RectangleF SiteRect = new RectangleF(600, 492, 64, 30);
        private static readonly RectangleF OptionsRect = new RectangleF(668, 492, 64, 30);
        private static readonly RectangleF ExitRect = new RectangleF(736, 492, 64, 30);
        /// <summary>
        /// The thin per-file bar is drawn above the total bar, and the current file name is drawn
        /// in the strip between them at y 461.
        /// </summary>
        private static readonly RectangleF FileBar = new RectangleF(20, 450, 560, 8);
        private static readonly RectangleF TotalBar = new RectangleF(20, 480, 560, 14);

        /// <summary>
        /// Main.exe, the game config and launcher.ini are all looked up in this folder.
        /// </summary>
        private readonly string clientDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Compared with manifest.Launcher to decide on a self-update, and drawn in the top-left
        /// corner as three parts.
        /// </summary>
        private readonly Version version = Assembly.GetExecutingAssembly().GetName().Version;
        private readonly Updater updater;
        /// <summary>
        /// Cancelled in OnFormClosing, so any manifest, file or status request that was given this
        /// token stops when the window closes.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so its handler can write fields without
        /// Invoke. RunUpdateAsync starts it only after a manifest has been fetched.
        /// </summary>
        private readonly System.Windows.Forms.Timer statusTimer = new System.Windows.Forms.Timer { Interval = 15000 };

        private readonly Image background;
        private readonly Font fTiny, fSmall, fBody, fBodyMed, fPanelTitle, fStart, fButton, fStatusBig;

        /// <summary>
        /// Holds the region id from HitTest under the mouse, or null; the paint code compares it
        /// against each region's id.
        /// </summary>
        private string hover;
        /// <summary>
        /// busy starts as true, so the start button reads AGUARDE and stays disabled until the
        /// first update run finishes.
        /// </summary>
        private bool canStart, busy = true;
        private Manifest manifest;
        private ServerStatus serverStatus;

        private string message = "Conectando ao servidor...";
        private string currentFile = "";
        /// <summary>
        /// Both values run from 0 to 1; DrawProgress shows totalFraction as a rounded percentage.
        /// </summary>
        private double fileFraction, totalFraction;
        private Color messageColor = Theme.Text;

        // DPI scale; painting and hit testing use logical 820x540 units
        private float scale = 1f;

        public MainForm()
        {
            Text = "DravaVia";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Bg;
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);

            using (var s = Theme.Resource("DravaVia.ico"))
                Icon = new Icon(s);
            using (var s = Theme.Resource("background.png"))
                background = Image.FromStream(s);

            fTiny = Theme.Font(Theme.Body, 11); fSmall = Theme.Font(Theme.BodyMedium, 13);
            fBody = Theme.Font(Theme.Body, 16); fBodyMed = Theme.Font(Theme.BodyMedium, 15);
            fPanelTitle = Theme.Font(Theme.Display, 15); fStart = Theme.Font(Theme.BodyBold, 24);
            fButton = Theme.Font(Theme.Body, 12); fStatusBig = Theme.Font(Theme.BodyBold, 30);

            // The primary and fallback manifest URLs come from launcher.ini when it holds valid
            // http(s) values, and from the built-in defaults otherwise.
            updater = new Updater(LauncherSettings.BaseUrl(clientDir), clientDir, LauncherSettings.FallbackBaseUrl(clientDir));
            // async void is correct for an event handler: RefreshStatusAsync has its own error handling
            statusTimer.Tick += async (s, e) => await RefreshStatusAsync();
        }

        // ---- frameless window that can still be minimized ----
        protected override CreateParams CreateParams
        {
            // Without WS_MINIMIZEBOX a form with no border does not minimize when WindowState is
            // set to Minimized or when its taskbar button is clicked.
            get { var cp = base.CreateParams; cp.Style |= 0x00020000 /*WS_MINIMIZEBOX*/; return cp; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The scale is relative to 96 DPI, so 120 DPI gives 1.25.
            using (var g = CreateGraphics()) scale = g.DpiX / 96f;
            ClientSize = new Size((int)(W * scale), (int)(H * scale));
            CenterToScreen();
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Startup runs the normal check; a repair from the options dialog runs the same method
            // with fullCheck set to true.
            await RunUpdateAsync(fullCheck: false);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The token is cancelled before the form goes away, so an await in RunUpdateAsync ends
            // in OperationCanceledException, which its filtered catch drops without showing an
            // error.
            cts.Cancel();
            statusTimer.Stop();
            base.OnFormClosing(e);
        }

        private async Task RunUpdateAsync(bool fullCheck)
        {
            // These fields are reset on every run, because a repair run can follow an earlier run
            // that failed or succeeded.
            busy = true; canStart = false; messageColor = Theme.Text;
            Invalidate();

            // IProgress marshals back to the UI thread - no manual Invoke needed
            var progress = new Progress<UpdateProgress>(p =>
            {
                message = p.Message;
                currentFile = p.CurrentFile ?? "";
                fileFraction = p.FileFraction;
                totalFraction = p.TotalFraction;
                Invalidate();
            });

            try
            {
                SetMessage("Conectando ao servidor...");
                manifest = await updater.GetManifestAsync(cts.Token);
                // The status refresh is started without awaiting it, so a slow status request does
                // not hold up the update. RefreshStatusAsync catches its own exceptions.
                _ = RefreshStatusAsync();
                statusTimer.Start();

                // The new process is started before this one closes. Program's single-instance
                // mutex waits up to 5 seconds, which gives this instance time to exit and release
                // it.
                if (Updater.IsNewer(manifest.Launcher, version))
                {
                    var exe = Application.ExecutablePath;
                    await updater.UpdateSelfAsync(manifest.Launcher, exe, progress, cts.Token);
                    SetMessage("Launcher atualizado. Reiniciando...");
                    Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = clientDir, UseShellExecute = false });
                    Close();
                    return;
                }

                // Ready state is set only after the files update completes; both bars are forced
                // to full and the file name is cleared.
                await updater.UpdateFilesAsync(manifest, fullCheck, progress, cts.Token);
                SetMessage("Pronto para jogar!", Theme.Green);
                currentFile = "";
                fileFraction = totalFraction = 1;
                canStart = true;
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested) { }
            catch (Exception ex)
            {
                // IOException messages are shown as they are, and every other failure gets a
                // "could not update" prefix.
                SetMessage(ex is IOException ? ex.Message : "Não foi possível atualizar: " + ex.Message, Theme.Red);
                // After a failed update the game can still be started if a Main.exe is already
                // present.
                canStart = File.Exists(Path.Combine(clientDir, "Main.exe"));
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the start button is never
                // left showing AGUARDE.
                busy = false;
                Invalidate();
            }
        }

        private async Task RefreshStatusAsync()
        {
            // Any failure sets the status to null, which DrawServer shows as "..." in the muted
            // color.
            try { serverStatus = await updater.GetStatusAsync(cts.Token); }
            catch { serverStatus = null; }
            Invalidate();
        }

        private void StartGame()
        {
            var exe = Path.Combine(clientDir, "Main.exe");
            if (!File.Exists(exe))
            {
                SetMessage("Main.exe não encontrado. Use OPÇÕES > Reparar arquivos.", Theme.Red);
                return;
            }
            try
            {
                // The server IP and port from the manifest are written into the game config before
                // launch; with no manifest, for example after a failed update, the values already
                // in the config are saved unchanged.
                var cfg = GameConfig.Load(clientDir);
                if (manifest?.Server != null)
                {
                    cfg.Set("CONNECTION SETTINGS", "ServerIP", manifest.Server.Ip);
                    cfg.Set("CONNECTION SETTINGS", "ServerPort", manifest.Server.Port.ToString());
                }
                cfg.Save();
                Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = clientDir, UseShellExecute = false });
                Close();
            }
            catch (Exception ex) { SetMessage("Não foi possível iniciar o jogo: " + ex.Message, Theme.Red); }
        }

        private async void OpenOptions()
        {
            // The dialog is given the busy flag. The full file check runs after the dialog closes,
            // and only if a repair was asked for.
            using (var dialog = new OptionsForm(GameConfig.Load(clientDir), busy))
            {
                dialog.ShowDialog(this);
                if (dialog.RepairRequested)
                    await RunUpdateAsync(fullCheck: true);
            }
        }

        /// <summary>
        /// Leaving out the color resets it to normal text, so a red error does not carry over to
        /// the next message.
        /// </summary>
        private void SetMessage(string text, Color? color = null)
        {
            message = text;
            messageColor = color ?? Theme.Text;
            Invalidate();
        }

        private static void OpenUrl(string url)
        {
            // Blank URLs are ignored, and errors from launching the browser are swallowed.
            if (string.IsNullOrWhiteSpace(url)) return;
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }

        // ------------------------------------------------------------------ paint

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // Everything below is drawn in logical units; this transform maps them to the real
            // pixel size.
            g.ScaleTransform(scale, scale);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            g.DrawImage(background, 0, 0, W, H);

            Theme.DrawTracked(g, "LAUNCHER V" + version.ToString(3), fTiny, Theme.Dim, 18, 14, 2.2f);

            DrawWindowButton(g, MinRect, "min");
            DrawWindowButton(g, CloseRect, "close");

            DrawNews(g);
            DrawServer(g);
            DrawProgress(g);

            // The enabled look uses the same condition as the click handler and the hand cursor:
            // canStart and not busy.
            Theme.GoldButton(g, StartRect, busy ? "AGUARDE" : "INICIAR", fStart, hover == "start", canStart && !busy, 4.5f);
            Theme.OutlineButton(g, SiteRect, "SITE", fButton, hover == "site");
            Theme.OutlineButton(g, OptionsRect, "OPÇÕES", fButton, hover == "options");
            Theme.OutlineButton(g, ExitRect, "SAIR", fButton, hover == "exit");

            using (var b = new SolidBrush(Theme.Faint))
                g.DrawString("© DravaVia · servidor privado sem vínculo com a Webzen", fTiny, b, 18, 516);
        }

        private void DrawWindowButton(Graphics g, RectangleF r, string id)
        {
            // Only the hovered button gets a fill: a translucent red one for close, the panel
            // hover color for minimize.
            if (hover == id)
                using (var b = new SolidBrush(id == "close" ? Color.FromArgb(160, 150, 40, 30) : Theme.PanelHover))
                    g.FillRectangle(b, r);
            using (var pen = new Pen(hover == id ? Theme.GoldBright : Theme.Muted, 1.4f))
            {
                // Both glyphs are centered on the rectangle: close is a 10x10 X, and minimize is a
                // 12-wide line one unit below the center.
                float cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                if (id == "close")
                {
                    g.DrawLine(pen, cx - 5, cy - 5, cx + 5, cy + 5);
                    g.DrawLine(pen, cx + 5, cy - 5, cx - 5, cy + 5);
                }
                else
                    g.DrawLine(pen, cx - 6, cy + 1, cx + 6, cy + 1);
            }
        }

        private void DrawPanelHeader(Graphics g, RectangleF panel, string title, string right = null)
        {
            Theme.PanelBox(g, panel);
            Theme.DrawTracked(g, title, fPanelTitle, Theme.Gold, panel.X + 16, panel.Y + 13, 1.4f);
            if (right != null)
                Theme.DrawTracked(g, right, fTiny, Theme.Muted, panel.Right - 16, panel.Y + 16, 1.8f, StringAlignment.Far);
            using (var pen = new Pen(Theme.Line))
                g.DrawLine(pen, panel.X, panel.Y + 42, panel.Right - 1, panel.Y + 42);
        }

        // ---- news: latest 3 items with a small tag, title and date ----
        private void DrawNews(Graphics g)
        {
            DrawPanelHeader(g, NewsRect, "NOTÍCIAS", "ABRIR SITE");

            // Shows "Carregando..." while no manifest has arrived, and "Nenhuma notícia" once a
            // manifest has no news.
            var items = manifest?.News ?? new System.Collections.Generic.List<NewsItem>();
            if (items.Count == 0)
            {
                using (var b = new SolidBrush(Theme.Dim))
                    g.DrawString(manifest == null ? "Carregando..." : "Nenhuma notícia no momento.",
                        fBodyMed, b, NewsRect.X + 16, NewsRect.Y + 56);
                return;
            }

            // No more than NewsRows items are drawn, whatever the manifest holds.
            for (int i = 0; i < Math.Min(NewsRows, items.Count); i++)
            {
                var row = NewsRow(i);
                var item = items[i];
                if (hover == "news" + i)
                    using (var b = new SolidBrush(Theme.PanelHover)) g.FillRectangle(b, row);
                // Each row after the first gets a divider along its top edge.
                if (i > 0)
                    using (var pen = new Pen(Theme.PanelHover))
                        g.DrawLine(pen, row.X, row.Y, row.Right, row.Y);

                var tag = (item.Tag ?? "INFO").ToUpperInvariant();
                // The badge width is the tracked tag width plus 14 units of padding, so a longer
                // tag pushes the title to the right.
                var tagW = Theme.MeasureTracked(g, tag, fTiny, 1.6f) + 14;
                var badge = new RectangleF(row.X + 16, row.Y + 16, tagW, 20);
                using (var b = new SolidBrush(Color.FromArgb(40, 194, 138, 54))) g.FillRectangle(b, badge);
                using (var pen = new Pen(Theme.Bronze)) g.DrawRectangle(pen, badge.X, badge.Y, badge.Width, badge.Height);
                Theme.DrawCentered(g, tag, fTiny, Theme.Accent, badge, 1.6f);

                // 100 units are left at the right for the date column, which is 82 wide at Right -
                // 96.
                var titleRect = new RectangleF(badge.Right + 12, row.Y + 14, row.Right - badge.Right - 100, 24);
                using (var ellipsis = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                using (var b = new SolidBrush(hover == "news" + i ? Theme.GoldBright : Theme.Text))
                    g.DrawString(item.Title ?? "", fBodyMed, b, titleRect, ellipsis);
                using (var b = new SolidBrush(Theme.Dim))
                using (var sf = new StringFormat { Alignment = StringAlignment.Far })
                    g.DrawString(item.Date ?? "", fSmall, b,
                        new RectangleF(row.Right - 96, row.Y + 16, 82, 20), sf);
            }
        }

        private const int NewsRows = 3;
        /// <summary>
        /// Rows are 50 units tall and start just below the header line, so three rows end at offset
        /// 193, inside the 196-unit panel.
        /// </summary>
        private static RectangleF NewsRow(int i) => new RectangleF(NewsRect.X + 1, NewsRect.Y + 43 + i * 50, NewsRect.Width - 2, 50);

        // ---- server: online status + vitals ----
        private void DrawServer(Graphics g)
        {
            DrawPanelHeader(g, StatusRect, "SERVIDOR");
            float x = StatusRect.X + 16;
            // Comparing with true treats a missing status as offline for the color choice, and the
            // null check above turns that case into "...".
            var online = serverStatus?.Online == true;
            var label = serverStatus == null ? "..." : online ? "ONLINE" : "OFFLINE";
            var color = serverStatus == null ? Theme.Muted : online ? Theme.Green : Theme.Red;

            using (var b = new SolidBrush(color))
                g.FillEllipse(b, x, StatusRect.Y + 70, 10, 10);
            Theme.DrawTracked(g, label, fStatusBig, color, x + 20, StatusRect.Y + 56, 1.5f);

            Row(g, "JOGADORES ONLINE", serverStatus?.Players?.ToString() ?? "—", StatusRect.Y + 110);
            // This value is fixed text and does not come from the manifest.
            Row(g, "VERSÃO", "Season VI Ep. 3", StatusRect.Y + 138);
            Row(g, "CLIENT", manifest == null ? "—" : FormatVersion(manifest.Version), StatusRect.Y + 166);
        }

        private void Row(Graphics g, string key, string value, float y)
        {
            Theme.DrawTracked(g, key, fTiny, Theme.Dim, StatusRect.X + 16, y + 3, 1.8f);
            using (var b = new SolidBrush(Theme.GoldBright))
            using (var sf = new StringFormat { Alignment = StringAlignment.Far })
                g.DrawString(value, fBodyMed, b, new RectangleF(StatusRect.X, y, StatusRect.Width - 16, 22), sf);
        }

        private static string FormatVersion(string v)
        {
            // Values shorter than 12 characters are shown unchanged. Longer ones are read as year
            // (0-3), month (4-5), day (6-7), hour (8-9) and minute (10-11), and shown as
            // DD/MM/YYYY HH:mm.
            return v == null ? "—" : v.Length < 12 ? v : v.Substring(6, 2) + "/" + v.Substring(4, 2) + "/" + v.Substring(0, 4)
                + " " + v.Substring(8, 2) + ":" + v.Substring(10, 2);
        }

        private void DrawProgress(Graphics g)
        {
            using (var b = new SolidBrush(messageColor))
            using (var ellipsis = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                g.DrawString(message ?? "", fBody, b, new RectangleF(18, 420, 490, 24), ellipsis);
            using (var b = new SolidBrush(Theme.Gold))
            using (var sf = new StringFormat { Alignment = StringAlignment.Far })
                g.DrawString(((int)Math.Round(totalFraction * 100)) + "%", fBody, b,
                    new RectangleF(500, 420, 80, 24), sf);

            Theme.Bar(g, FileBar, fileFraction);
            using (var b = new SolidBrush(Theme.Dim))
            using (var sf = new StringFormat { Trimming = StringTrimming.EllipsisPath, FormatFlags = StringFormatFlags.NoWrap })
                g.DrawString(currentFile, fTiny, b, new RectangleF(20, 461, 560, 16), sf);
            Theme.Bar(g, TotalBar, totalFraction);
        }

        // ------------------------------------------------------------------ input

        private string HitTest(Point p)
        {
            // Mouse coordinates are in pixels, so they are divided by the scale before testing
            // against the logical rectangles.
            float x = p.X / scale, y = p.Y / scale;   // hit rects are in logical 820x540 units
            bool In(RectangleF r) => r.Contains(x, y);
            if (In(MinRect)) return "min";
            if (In(CloseRect)) return "close";
            if (In(StartRect)) return "start";
            if (In(SiteRect)) return "site";
            if (In(OptionsRect)) return "options";
            if (In(ExitRect)) return "exit";
            // The right 110 units of the news header, where the ABRIR SITE label is drawn, open
            // the site.
            if (In(new RectangleF(NewsRect.Right - 110, NewsRect.Y, 110, 42))) return "newsSite";
            // Uses the same cap as DrawNews, so only rows that are actually drawn can be hit.
            int count = Math.Min(NewsRows, manifest?.News?.Count ?? 0);
            for (int i = 0; i < count; i++)
                if (In(NewsRow(i))) return "news" + i;
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var region = HitTest(e.Location);
            // The start region shows the hand cursor only while it can be clicked.
            var clickable = region != null && (region != "start" || (canStart && !busy));
            Cursor = clickable ? Cursors.Hand : Cursors.Default;
            // The form repaints only when the hovered region changes, not on every mouse move.
            if (region != hover)
            {
                hover = region;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hover = null;
            Invalidate();
        }

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A left press outside every region drags the window: after ReleaseCapture, sending
            // WM_NCLBUTTONDOWN (0xA1) with HTCAPTION (2) makes Windows treat the press as one on a
            // title bar.
            if (e.Button == MouseButtons.Left && HitTest(e.Location) == null)
            {
                ReleaseCapture();
                SendMessage(Handle, 0xA1, (IntPtr)0x2, IntPtr.Zero);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var region = HitTest(e.Location);
            switch (region)
            {
                case "min": WindowState = FormWindowState.Minimized; break;
                case "close": case "exit": Close(); break;
                case "start": if (canStart && !busy) StartGame(); break;
                // Uses the manifest's site link when there is one, and the updater's base URL
                // otherwise.
                case "site": case "newsSite": OpenUrl(manifest?.Site ?? updater.BaseUrl); break;
                case "options": OpenOptions(); break;
                default:
                    // Region ids "news0" to "news2" carry the row index after the four-letter
                    // prefix; "newsSite" is matched by its own case above and never reaches this
                    // branch.
                    if (region != null && region.StartsWith("news"))
                        OpenUrl(manifest?.News[int.Parse(region.Substring(4))].Url);
                    break;
            }
        }
    }
}
