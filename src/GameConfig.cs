/*
 * Reads and rewrites a plain-text config of one key and value per line. Parse maps it
 * case-insensitively, Merge replaces chosen keys in place, Read and Write apply these to the file
 * under the root with Latin1 so each byte maps to one character and back, and Int, Music and
 * MusicValue convert stored strings to and from clamped numbers.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DaldaRo;

public static class GameConfig
{
    /// <summary>
    /// The key is the first non-space token and the optional rest, trimmed, is the value, so "WIDTH
    /// 1024" gives WIDTH and 1024, and a bare key gives an empty value.
    /// </summary>
    private static readonly Regex Directive = new(@"^\s*(\S+)(?:\s+(.*?))?\s*$");
    public static Dictionary<string, string> Parse(string text)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
        {
            var match = Directive.Match(line);
            // A repeated key keeps its last value.
            if (match.Success && line.Trim().Length > 0) values[match.Groups[1].Value] = match.Groups[2].Value;
        }
        return values;
    }
    public static string Merge(string original, IReadOnlyDictionary<string, string> values)
    {
        var wanted = values.ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
        var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var output = new List<string>();
        foreach (var line in original.Replace("\r\n", "\n").Split('\n'))
        {
            var match = Directive.Match(line);
            string key = match.Success ? match.Groups[1].Value : "";
            if (key.Length > 0 && wanted.TryGetValue(key, out var value))
            { output.Add(key.ToUpperInvariant() + "\t" + value); wanted.Remove(key); written.Add(key); }
            else if (key.Length == 0 || !written.Contains(key)) if (line.Length > 0) output.Add(line);
        }
        // Keys the file lacked are appended at the end.
        output.AddRange(wanted.Select(v => v.Key.ToUpperInvariant() + "\t" + v.Value));
        return string.Join("\r\n", output) + "\r\n";
    }
    private static string PathOf(string root) => UpdateEngine.Target(root, "metin2.cfg");
    public static Dictionary<string, string> Read(string root)
    {
        var path = PathOf(root);
        return File.Exists(path) ? Parse(File.ReadAllText(path, Encoding.Latin1)) : new(StringComparer.OrdinalIgnoreCase);
    }
    public static void Write(string root, IReadOnlyDictionary<string, string> values)
    {
        var path = PathOf(root);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var original = File.Exists(path) ? File.ReadAllText(path, Encoding.Latin1) : "";
        var temporary = path + ".jalnelia-install-" + Guid.NewGuid().ToString("N");
        // The temporary sibling replaces the target only once fully written; the finally deletes
        // it if writing or moving failed.
        try { File.WriteAllText(temporary, Merge(original, values), Encoding.Latin1); File.Move(temporary, path, true); }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
    public static int Int(IReadOnlyDictionary<string, string> values, string key, int fallback, int min, int max)
        => values.TryGetValue(key, out var text) && int.TryParse(text.Trim(), out var number) ? Math.Clamp(number, min, max) : fallback;
    public static double Music(IReadOnlyDictionary<string, string> values)
    {
        if (!values.TryGetValue("MUSIC_VOLUME", out var text)) return 1;
        text = text.Trim();
        if (text.Contains('.') && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var linear)) return Math.Clamp(linear, 0, 1);
        if (!int.TryParse(text, out var oldLevel)) return 1;
        // A value without a dot is read as a level: 5 gives 10^0 = 1, 1 gives 10^-0.8 ≈ 0.16, zero
        // or below gives 0, and anything above 5 clamps to 1.
        return oldLevel <= 0 ? 0 : Math.Clamp(Math.Pow(10, -1 + oldLevel / 5.0), 0, 1);
    }
    /// <summary>
    /// Always three decimals with a dot, so 0.5 becomes 0.500 and Music reads it back as a linear
    /// volume.
    /// </summary>
    public static string MusicValue(double volume) => Math.Clamp(volume, 0, 1).ToString("0.000", CultureInfo.InvariantCulture);
}
