using System.Drawing;
namespace DaldaRo;
/// <summary>Uygulamayla düzenlenen oyun ayarları.</summary>
public sealed record GameOptions(Size? Resolution, bool Fullscreen, int Shadow, double Music, int Effects, bool SoftwareCursor)
{
    /// <summary>
    /// Defaults carry no resolution, so the dialog shows the automatic entry; full-screen mode is
    /// passed in so resetting keeps the current screen mode.
    /// </summary>
    public static GameOptions Defaults(bool fullscreen) => new(null, fullscreen, 3, 1, 5, false);

    /// <summary>Mevcut config değerlerini seçenek nesnesine dönüştürür.</summary>
    public static GameOptions From(IReadOnlyDictionary<string, string> cfg, Size? resolution, bool fullscreen) =>
        new(resolution, fullscreen, GameConfig.Int(cfg, "SHADOW_LEVEL", 3, 0, 5), GameConfig.Music(cfg),
            GameConfig.Int(cfg, "VOICE_VOLUME", 5, 0, 5), GameConfig.Int(cfg, "SOFTWARE_CURSOR", 0, 0, 1) == 1);

    public Dictionary<string, string> ConfigValues() => new(StringComparer.OrdinalIgnoreCase)
    {
        ["SHADOW_LEVEL"] = Shadow.ToString(),
        ["MUSIC_VOLUME"] = GameConfig.MusicValue(Music),
        ["VOICE_VOLUME"] = Effects.ToString(),
        ["SOFTWARE_CURSOR"] = SoftwareCursor ? "1" : "0"
    };

    public static Size? ParseResolution(string text)
    {
        // A null text becomes an empty string; the split uses a bare 'x', so "1920x1080" parses
        // and int.TryParse tolerates the spaces in "1920 x 1080".
        var p = (text ?? "").Trim().Split('x');
        // Anything outside 800..16384 wide or 600..16384 high, or with more than one 'x', yields
        // null.
        return p.Length == 2 && int.TryParse(p[0], out var w) && int.TryParse(p[1], out var h) &&
               w is >= 800 and <= 16384 && h is >= 600 and <= 16384 ? new Size(w, h) : null;
    }
}
