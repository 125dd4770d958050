using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace DaldaRo;
public sealed class SettingsDialog : Form
{
    static readonly string[] ShadowNames = ["Kapalı", "Çok düşük", "Düşük", "Orta", "Yüksek", "Çok yüksek"];
    /// <summary>
    /// Eleven steps, index 0 "Kapalı" and index i showing i*10 percent; music index 7 maps to 0.7.
    /// </summary>
    static readonly string[] Percent10 = Enumerable.Range(0, 11).Select(i => i == 0 ? "Kapalı" : $"%{i * 10}").ToArray();
    /// <summary>
    /// Six steps of 20 percent, matching the 0..5 range effects are read and written with.
    /// </summary>
    static readonly string[] Percent20 = Enumerable.Range(0, 6).Select(i => i == 0 ? "Kapalı" : $"%{i * 20}").ToArray();
    /// <summary>
    /// Layout scale, never below 0.5; every position and font size is multiplied by it.
    /// </summary>
    readonly float s;
    readonly IReadOnlyList<Size> modes;
    readonly List<Font> fonts = [];
    readonly Label title = Caption("AYARLAR", Palette.Ink), subtitle = Caption("Değişiklikler oyun bir sonraki açılışında uygulanır.", Palette.Muted);
    readonly Label graphics = Caption("GÖRÜNTÜ", Palette.Gold), sound = Caption("SES", Palette.Gold),
        other = Caption("DİĞER", Palette.Gold), resolutionLabel = Caption("Çözünürlük", Palette.Ink),
        modeLabel = Caption("Ekran modu", Palette.Ink), shadowLabel = Caption("Gölge kalitesi", Palette.Ink),
        musicLabel = Caption("Müzik sesi", Palette.Ink), effectsLabel = Caption("Efekt sesi", Palette.Ink);
    readonly GoldChoice resolution = new() { AccessibleName = "Çözünürlük" }, mode = new() { AccessibleName = "Ekran modu" },
        shadow = new() { AccessibleName = "Gölge kalitesi" }, music = new() { AccessibleName = "Müzik sesi" },
        effects = new() { AccessibleName = "Efekt sesi" };
    readonly GoldCheckBox cursor = new() { Text = "Yazılım imleci", ForeColor = Palette.Ink };
    readonly ActionButton defaults = new() { Text = "Varsayılanlar", Glyph = ActionGlyph.Refresh, AccessibleName = "Varsayılan ayarlara dön" };
    readonly ActionButton cancel = new() { Text = "Vazgeç", Glyph = ActionGlyph.None, AccessibleName = "Değişiklikleri kaydetmeden kapat" };
    readonly GoldButton save = new() { Text = "KAYDET", AccessibleName = "Ayarları kaydet" };
    readonly Button close = new TextLinkButton { Text = "×", ForeColor = Palette.Ink, AccessibleName = "Ayarları kapat" };
    [DllImport("user32.dll")] static extern bool ReleaseCapture();
    [DllImport("user32.dll")] static extern nint SendMessage(nint h, int m, nint w, nint l);
    public GameOptions Result { get; private set; }
    public SettingsDialog(GameOptions current, IReadOnlyList<Size> modes, float scale)
    {
        // A scale of 0.25 is raised to 0.5 so controls and fonts do not collapse.
        s = Math.Max(.5f, scale); this.modes = modes; Result = current;
        Text = "Jalnelia Ayarlar"; FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false; AutoScaleMode = AutoScaleMode.None; BackColor = Palette.Surface; ForeColor = Palette.Ink;
        DoubleBuffered = true; KeyPreview = true; cursor.AccessibleName = cursor.Text;
        // Entry 0 is automatic, so mode k sits at index k+1; Apply and Read both rely on this
        // offset.
        resolution.Options = ["Otomatik (ekrana göre)", .. modes.Select(m => $"{m.Width} x {m.Height}")];
        mode.Options = ["Tam ekran", "Pencere"]; shadow.Options = ShadowNames; music.Options = Percent10; effects.Options = Percent20;
        // Options must be assigned before Apply sets indexes into them.
        Apply(current);
        Controls.AddRange([title, subtitle, close, graphics, resolutionLabel, resolution, modeLabel, mode, shadowLabel, shadow,
            sound, musicLabel, music, effectsLabel, effects, other, cursor, defaults, cancel, save]);
        close.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
        cancel.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
        // Passing the current mode index keeps the screen mode while every other choice is reset.
        defaults.Click += (_, _) => Apply(GameOptions.Defaults(mode.Index == 0));
        save.Click += (_, _) => { Result = Read(); DialogResult = DialogResult.OK; Close(); };
        // ClientSize is set before LayoutContent so the scaled bounds match the scaled dialog
        // size.
        AcceptButton = save; CancelButton = cancel; ClientSize = new Size((int)(560 * s), (int)(516 * s)); LayoutContent();
    }
    static Label Caption(string t, Color c) => new() { Text = t, ForeColor = c, BackColor = Color.Transparent, AutoSize = false };
    void Apply(GameOptions o)
    {
        // A resolution not present in modes falls back to the automatic entry.
        var i = o.Resolution is { } r ? modes.ToList().IndexOf(r) : -1;
        resolution.Index = i < 0 ? 0 : i + 1; mode.Index = o.Fullscreen ? 0 : 1; shadow.Index = o.Shadow;
        // Music is clamped to 0..1 and rounded to the nearest tenth, so 0.74 selects index 7,
        // shown as 70 percent.
        music.Index = (int)Math.Round(Math.Clamp(o.Music, 0, 1) * 10); effects.Index = o.Effects; cursor.Checked = o.SoftwareCursor;
    }
    /// <summary>
    /// Index 0 gives a null resolution; any other index is shifted back by one into modes.
    /// </summary>
    GameOptions Read() => new(resolution.Index == 0 ? null : modes[resolution.Index - 1], mode.Index == 0,
        shadow.Index, music.Index / 10.0, effects.Index, cursor.Checked);
    void LayoutContent()
    {
        // Coordinates are in a 560x516 design space scaled by s; at s=1.5 an x of 238 becomes 357.
        void Put(Control c, int x, int y, int w, int h) => c.SetBounds((int)(x * s), (int)(y * s), (int)(w * s), (int)(h * s));
        Put(title, 30, 24, 400, 34); Put(subtitle, 31, 60, 470, 22); Put(close, 506, 16, 40, 34);
        Put(graphics, 30, 104, 200, 20); int row = 130;
        foreach (var (l, c) in new[] { (resolutionLabel, resolution), (modeLabel, mode), (shadowLabel, shadow) })
        { Put(l, 30, row, 200, 36); Put(c, 238, row, 292, 36); row += 44; }
        // The sound section starts at a fixed 272, just below the three graphics rows that end at
        // row 262.
        Put(sound, 30, 272, 200, 20); row = 298;
        foreach (var (l, c) in new[] { (musicLabel, music), (effectsLabel, effects) })
        { Put(l, 30, row, 200, 36); Put(c, 238, row, 292, 36); row += 44; }
        Put(other, 30, 396, 200, 20); Put(cursor, 30, 420, 300, 30); Put(defaults, 30, 466, 160, 36); Put(cancel, 238, 466, 120, 36); Put(save, 370, 460, 160, 46);
        title.Font = Px(24, FontStyle.Bold, "Georgia"); subtitle.Font = Px(13);
        graphics.Font = sound.Font = other.Font = Px(12, FontStyle.Bold);
        Font small = Px(15);
        foreach (var c in new Control[] { resolutionLabel, modeLabel, shadowLabel, musicLabel, effectsLabel, resolution, mode, shadow, music, effects, cursor, defaults, cancel })
            c.Font = small;
        foreach (var l in new Label[] { resolutionLabel, modeLabel, shadowLabel, musicLabel, effectsLabel }) l.TextAlign = ContentAlignment.MiddleLeft;
        save.Font = Px(16, FontStyle.Bold); close.Font = Px(23);
    }
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        var g = e.Graphics; using (var b = new LinearGradientBrush(ClientRectangle, Color.FromArgb(27, 32, 29), Color.FromArgb(15, 19, 17), 90)) g.FillRectangle(b, ClientRectangle);
        using (var p = new Pen(Palette.Gold)) g.DrawRectangle(p, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        // These two divider lines at 92 and 454 frame the content area between the header and the
        // buttons.
        using var line = new Pen(Palette.Edge); g.DrawLine(line, 30 * s, 92 * s, 530 * s, 92 * s); g.DrawLine(line, 30 * s, 454 * s, 530 * s, 454 * s);
    }
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Only the header band above the first divider starts a window drag.
        if (e.Button == MouseButtons.Left && e.Y < 90 * s)
        {
            // Releasing capture and sending WM_NCLBUTTONDOWN with HTCAPTION (2) lets Windows move
            // this borderless form as if by its title bar.
            ReleaseCapture(); SendMessage(Handle, 0xA1, 2, 0);
        }
    }
    /// <summary>
    /// Every font made by Px is owned here and disposed along with the form.
    /// </summary>
    protected override void Dispose(bool disposing) { if (disposing) foreach (var f in fonts) f.Dispose(); base.Dispose(disposing); }
    /// <summary>
    /// Fonts are sized in pixels scaled by s and recorded so Dispose can free them.
    /// </summary>
    Font Px(float px, FontStyle style = FontStyle.Regular, string family = "Segoe UI") { var f = new Font(family, px * s, style, GraphicsUnit.Pixel); fonts.Add(f); return f; }
}
