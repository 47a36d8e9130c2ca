/*
 * Defines the launcher's shared look: a fixed colour palette, fonts loaded from embedded
 * resources, and GDI+ helpers that draw letter-spaced text, buttons, progress bars and panels.
 * Load must run once before Font or the family properties are used. It registers each bundled font
 * in a private collection and falls back to a generic family when a resource is missing. The
 * drawing helpers build on DrawTracked, which places text one character at a time with extra
 * spacing. They draw on the caller's Graphics and never dispose it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace DravaVia.Launcher.UI
{
    internal static class Theme
    {
        public static readonly Color Bg = ColorTranslator.FromHtml("#0d0b09");
        /// <summary>
        /// Partly transparent (alpha 225), so whatever is behind a panel shows through slightly.
        /// </summary>
        public static readonly Color Panel = Color.FromArgb(225, 21, 17, 12);
        public static readonly Color PanelHover = ColorTranslator.FromHtml("#1f1911");
        public static readonly Color Input = ColorTranslator.FromHtml("#0b0907");
        public static readonly Color Line = ColorTranslator.FromHtml("#2a2218");
        public static readonly Color LineStrong = ColorTranslator.FromHtml("#3a2e1e");
        public static readonly Color Bronze = ColorTranslator.FromHtml("#6b5230");
        public static readonly Color Accent = ColorTranslator.FromHtml("#c28a36");
        public static readonly Color Gold = ColorTranslator.FromHtml("#e9cf8f");
        public static readonly Color GoldBright = ColorTranslator.FromHtml("#fbe3a1");
        public static readonly Color Text = ColorTranslator.FromHtml("#e8e2d6");
        public static readonly Color Muted = ColorTranslator.FromHtml("#a8977a");
        public static readonly Color Dim = ColorTranslator.FromHtml("#7c6c52");
        public static readonly Color Faint = ColorTranslator.FromHtml("#5c4e38");
        public static readonly Color Green = ColorTranslator.FromHtml("#7fce8a");
        public static readonly Color Red = ColorTranslator.FromHtml("#e07a6a");
        public static readonly Color Dark = ColorTranslator.FromHtml("#1a1208");

        /// <summary>
        /// Holds every collection for the life of the process, so the families taken from it stay
        /// usable.
        /// </summary>
        private static readonly List<PrivateFontCollection> Collections = new List<PrivateFontCollection>();
        public static FontFamily Display { get; private set; }
        public static FontFamily Body { get; private set; }
        public static FontFamily BodyBold { get; private set; }
        public static FontFamily BodyMedium { get; private set; }

        public static void Load()
        {
            Display = AddFont("Cinzel-Bold.ttf") ?? FontFamily.GenericSerif;
            Body = AddFont("BarlowCondensed-SemiBold.ttf") ?? FontFamily.GenericSansSerif;
            // Bold and medium fall back to Body, which may itself be the generic sans-serif
            // family.
            BodyBold = AddFont("BarlowCondensed-Bold.ttf") ?? Body;
            BodyMedium = AddFont("BarlowCondensed-Medium.ttf") ?? Body;
        }

        /// <summary>
        /// Sizes are in pixels, not points, so text keeps its size whatever the DPI; an unsupported
        /// style falls back to Regular, or to Bold, Italic or Bold Italic in that order when the family
        /// has no Regular (a family loaded from a bold font file alone).
        /// </summary>
        public static Font Font(FontFamily family, float px, FontStyle style = FontStyle.Regular)
        {
            // Example: asking for Regular on a family with only Bold sets s to Regular, which is
            // unavailable; the loop then picks Bold, and later entries are skipped because s is
            // now available.
            var s = family.IsStyleAvailable(style) ? style : FontStyle.Regular;
            foreach (var fallback in new[] { FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic })
                if (!family.IsStyleAvailable(s) && family.IsStyleAvailable(fallback)) s = fallback;
            return new Font(family, px, s, GraphicsUnit.Pixel);
        }

        public static System.IO.Stream Resource(string name)
        {
            // Returns null when no resource with that name is embedded.
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        private static FontFamily AddFont(string resource)
        {
            using (var stream = Resource(resource))
            {
                if (stream == null) return null;
                // The whole file is read into memory and copied to an unmanaged block, because
                // AddMemoryFont takes a pointer.
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                var ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(bytes.Length);
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, bytes.Length);
                var pfc = new PrivateFontCollection();
                pfc.AddMemoryFont(ptr, bytes.Length);
                Collections.Add(pfc);
                // Only the first family in the file is returned.
                return pfc.Families[0];
            }
        }

        public static void DrawTracked(Graphics g, string text, Font font, Color color, float x, float y, float tracking, StringAlignment align = StringAlignment.Near)
        {
            // Center alignment moves the start left by half the measured width and Far by all of
            // it, so x marks the centre or the right edge.
            float total = MeasureTracked(g, text, font, tracking);
            if (align == StringAlignment.Center) x -= total / 2F;
            else if (align == StringAlignment.Far) x -= total;
            using (var brush = new SolidBrush(color))
            {
                foreach (var ch in text)
                {
                    var s = ch.ToString();
                    // Each character is drawn separately so the tracking gap can be added after
                    // it.
                    g.DrawString(s, font, brush, x, y, StringFormat.GenericTypographic);
                    x += CharWidth(g, s, font) + tracking;
                }
            }
        }

        public static float MeasureTracked(Graphics g, string text, Font font, float tracking)
        {
            float w = 0;
            foreach (var ch in text) w += CharWidth(g, ch.ToString(), font) + tracking;
            // Every character adds its width plus tracking, and the last gap is removed: three 10
            // px characters with tracking 2 give 36 - 2 = 34. An empty string gives 0, not -2.
            return Math.Max(0, w - tracking);
        }

        private static float CharWidth(Graphics g, string s, Font font)
        {
            // The typographic format does not give a lone space its advance, so a space's width is
            // taken as the difference between "a a" and "aa".
            if (s == " ") return g.MeasureString("a a", font, System.Drawing.PointF.Empty, StringFormat.GenericTypographic).Width
                              - g.MeasureString("aa", font, System.Drawing.PointF.Empty, StringFormat.GenericTypographic).Width;
            return g.MeasureString(s, font, System.Drawing.PointF.Empty, StringFormat.GenericTypographic).Width;
        }

        public static void GoldButton(Graphics g, RectangleF r, string label, Font font, bool hover, bool enabled, float tracking)
        {
            if (!enabled)
            {
                // A disabled button is a flat dark fill with a thin line border and faint text; it
                // has no hover state.
                using (var b = new SolidBrush(Color.FromArgb(200, 21, 17, 12))) g.FillRectangle(b, r);
                using (var p = new Pen(Line)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
                DrawCentered(g, label, font, Faint, r, tracking);
                return;
            }
            // The black endpoints are placeholders, replaced by a three-stop blend at 0, 55% and
            // 100% of the height.
            using (var fill = new LinearGradientBrush(r, Color.Black, Color.Black, LinearGradientMode.Vertical))
            {
                var colors = hover
                    ? new[] { ColorTranslator.FromHtml("#fff0bd"), ColorTranslator.FromHtml("#d99d45"), ColorTranslator.FromHtml("#b88434") }
                    : new[] { ColorTranslator.FromHtml("#f6dc98"), Accent, ColorTranslator.FromHtml("#a5752c") };
                var blend = new ColorBlend { Colors = colors, Positions = new[] { 0F, 0.55F, 1F } };
                fill.InterpolationColors = blend;
                g.FillRectangle(fill, r);
            }
            // Draws a one-pixel translucent white highlight just inside the top edge.
            using (var hi = new Pen(Color.FromArgb(115, 255, 255, 255))) g.DrawLine(hi, r.X + 1, r.Y + 1, r.Right - 2, r.Y + 1);
            // Width and height minus one keep the border inside r.
            using (var p = new Pen(GoldBright)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            DrawCentered(g, label, font, Dark, r, tracking);
        }

        public static void OutlineButton(Graphics g, RectangleF r, string label, Font font, bool hover, float tracking = 1.6f)
        {
            using (var b = new SolidBrush(hover ? PanelHover : Color.FromArgb(200, 20, 15, 10))) g.FillRectangle(b, r);
            using (var p = new Pen(hover ? Accent : Bronze)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            DrawCentered(g, label, font, hover ? GoldBright : Gold, r, tracking);
        }

        public static void DrawCentered(Graphics g, string label, Font font, Color color, RectangleF r, float tracking)
        {
            // Places the text top so the font's line height is vertically centred, then one pixel
            // lower.
            float th = font.GetHeight(g);
            DrawTracked(g, label, font, color, r.X + r.Width / 2, r.Y + (r.Height - th) / 2 + 1, tracking, StringAlignment.Center);
        }

        public static void Bar(Graphics g, RectangleF r, double fraction)
        {
            using (var back = new SolidBrush(Input)) g.FillRectangle(back, r);
            // The fraction is clamped to 0..1 and scaled to the inner width inside the 1 px
            // border: 0.5 on a 202-wide bar gives 100.
            float w = (float)(Math.Max(0, Math.Min(1, fraction)) * (r.Width - 2));
            // A fill narrower than one pixel is skipped, so a fraction of 0.002 on that bar leaves
            // it empty.
            if (w >= 1)
            {
                var fill = new RectangleF(r.X + 1, r.Y + 1, w, r.Height - 2);
                // The gradient spans the whole bar, so a partial fill shows only the darker left
                // part of the colour range.
                using (var grad = new LinearGradientBrush(new RectangleF(r.X, r.Y, r.Width, r.Height),
                       ColorTranslator.FromHtml("#8a5e22"), ColorTranslator.FromHtml("#f3cf7a"), LinearGradientMode.Horizontal))
                    g.FillRectangle(grad, fill);
            }
            using (var p = new Pen(Line)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
        }

        public static void PanelBox(Graphics g, RectangleF r)
        {
            using (var b = new SolidBrush(Panel)) g.FillRectangle(b, r);
            using (var p = new Pen(Line)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
        }
    }
}
