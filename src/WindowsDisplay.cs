using System.Runtime.InteropServices;
namespace DaldaRo;
/// <summary>
/// The primary display's modes in real pixels, from user32. Mono has no user32, so there the
/// primary screen's bounds answer as its one mode.
/// </summary>
static class WindowsDisplay
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        public short SpecVersion, DriverVersion, Size, DriverExtra;
        public int Fields, PositionX, PositionY, Orientation, FixedOutput;
        public short Color, Duplex, YResolution, TTOption, Collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
        public short LogPixels;
        public int BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency, IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
    }
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern bool EnumDisplaySettings(string? device, int mode, ref DevMode devMode);
    const int CurrentSettings = -1;
    static DevMode Empty() => new() { DeviceName = "", FormName = "", Size = (short)Marshal.SizeOf<DevMode>() };
    static bool NoUser32(Exception ex) => ex is EntryPointNotFoundException or DllNotFoundException;

    /// <summary>
    /// Every mode of the primary display, distinct and ascending, from 800x600 up, since smaller
    /// sizes are refused by GameOptions.ParseResolution and DisplaySettings.Configure.
    /// </summary>
    public static IReadOnlyList<Size> PrimaryModes()
    {
        try
        {
            var modes = new List<Size>();
            var mode = Empty();
            for (int i = 0; EnumDisplaySettings(null, i, ref mode); i++)
                if (mode.PelsWidth >= 800 && mode.PelsHeight >= 600) modes.Add(new Size(mode.PelsWidth, mode.PelsHeight));
            return modes.Distinct().OrderBy(m => m.Width).ThenBy(m => m.Height).ToList();
        }
        catch (Exception ex) when (NoUser32(ex)) { return [Screen.PrimaryScreen.Bounds.Size]; }
    }
    public static Size PrimaryPixels()
    {
        try { var mode = Empty(); return EnumDisplaySettings(null, CurrentSettings, ref mode) ? new Size(mode.PelsWidth, mode.PelsHeight) : Screen.PrimaryScreen.Bounds.Size; }
        catch (Exception ex) when (NoUser32(ex)) { return Screen.PrimaryScreen.Bounds.Size; }
    }
}
