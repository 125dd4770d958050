using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace DaldaRo;
sealed class GoldProgress : Control
{
    double value; bool indeterminate; int offset;
    readonly System.Windows.Forms.Timer animation = new() { Interval = 35 };
    /// <summary>
    /// Values are clamped to 0..1, so the bar never draws wider than the control.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public double Value { get => value; set { this.value = Math.Clamp(value, 0, 1); Invalidate(); } }
    /// <summary>
    /// The timer runs only while the bar is both indeterminate and visible; OnVisibleChanged keeps
    /// this true when visibility changes.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public bool Indeterminate { get => indeterminate; set { indeterminate = value; animation.Enabled = value && Visible; Invalidate(); } }
    public GoldProgress()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        AccessibleName = "İşlem ilerlemesi"; AccessibleRole = AccessibleRole.ProgressBar;
        // The segment sweeps across the width plus a quarter so it slides fully off the right
        // before wrapping; Max(1, ...) avoids modulo by zero at width 0.
        animation.Tick += (_, _) => { offset = (offset + 5) % Math.Max(1, Width + Width / 4); Invalidate(); };
    }
    protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); animation.Enabled = indeterminate && Visible; }
    protected override void OnPaint(PaintEventArgs e)
    {
        if (Width <= 0 || Height <= 0) return; e.Graphics.Clear(Color.FromArgb(45, 47, 39));
        using var brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(143, 110, 49), Color.FromArgb(238, 208, 144), 0f);
        // The quarter-width segment starts off the left edge, at offset minus its width.
        if (indeterminate) e.Graphics.FillRectangle(brush, offset - Width / 4, 0, Width / 4, Height);
        else e.Graphics.FillRectangle(brush, 0, 0, (int)(Width * value), Height);
    }
    protected override void Dispose(bool disposing) { if (disposing) animation.Dispose(); base.Dispose(disposing); }
}
