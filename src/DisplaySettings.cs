/*
 * Turns a fullscreen flag and a resolution into display directives and merges them into the game's
 * configuration file under the root, keeping every other line the file already has.
 */
using System.Text;

namespace DaldaRo;

public static class DisplaySettings
{
    public static string Configure(string original, bool fullscreen, int width, int height)
    {
        // Accepts sizes from 800x600 up to 16384 on either side; anything outside throws before
        // the file is touched.
        if (width < 800 || height < 600 || width > 16384 || height > 16384) throw new ArgumentOutOfRangeException(nameof(width));
        return GameConfig.Merge(original, Values(fullscreen, width, height));
    }
    public static Dictionary<string, string> Values(bool fullscreen, int width, int height) => new(StringComparer.OrdinalIgnoreCase)
    {
        ["WINDOWED"] = fullscreen ? "0" : "1",
        ["WIDTH"] = width.ToString(),
        ["HEIGHT"] = height.ToString(),
        ["BPP"] = "32",
        ["FREQUENCY"] = "0"
    };
    public static void Write(string root, bool fullscreen, int width, int height)
    {
        var path = UpdateEngine.Target(root, "metin2.cfg");
        var original = File.Exists(path) ? File.ReadAllText(path, Encoding.Latin1) : "";
        var temporary = path + ".jalnelia-install-" + Guid.NewGuid().ToString("N");
        try { File.WriteAllText(temporary, Configure(original, fullscreen, width, height), Encoding.Latin1); File.Move(temporary, path, true); }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
