/*
 * Checks metin2.cfg handling as plain text and values: GameConfig's parsing, merging and clamped
 * readers, the GameOptions round trip through config values and resolution text, and
 * DisplaySettings rewriting a real file in a temporary folder.
 */
namespace DaldaRo.Tests;

public class SettingsDataTests
{
    [Fact]
    public void GameConfigParsesAndMergesMetin2Cfg()
    {
        // Key lookups ignore case, and a later duplicate wins (WIDTH 1024 over width 800). Blank
        // lines and CR are skipped, spaces around a value are trimmed, and a key with no value
        // reads as empty.
        var parsed = GameConfig.Parse("width 800\r\n\n  HEIGHT   600  \nWIDTH 1024\nFLAG");
        Assert.Equal("1024", parsed["WIDTH"]);
        Assert.Equal("600", parsed["height"]);
        Assert.Equal("", parsed["FLAG"]);
        // The first wanted key is rewritten in place, its duplicates dropped, the rest kept and new keys appended.
        var merged = GameConfig.Merge("width 800\n; note\nWIDTH 1024\nFOO bar\n", new Dictionary<string, string> { ["Width"] = "1920", ["new"] = "1" });
        // Lines end in CRLF. Rewritten and appended keys come out upper-cased with a tab before
        // the value, while untouched lines such as "; note" and "FOO bar" keep their text.
        Assert.Equal("WIDTH\t1920\r\n; note\r\nFOO bar\r\nNEW\t1\r\n", merged);
    }

    [Fact]
    public void GameConfigReadsOldAndNewScales()
    {
        double Music(string text) => GameConfig.Music(new Dictionary<string, string> { ["MUSIC_VOLUME"] = text });
        Assert.Equal(0.5, Music(" 0.500 "));
        // A decimal value like 0.500 is taken as is. The whole numbers 5 and 3 read as 1 and about
        // 0.398, and a negative value clamps to 0.
        Assert.Equal(1, Music("5"));
        Assert.Equal(0.398, Music("3"), 3);
        Assert.Equal(0, Music("-2"));
        Assert.Equal(1, GameConfig.Music(new Dictionary<string, string>()));
        var values = new Dictionary<string, string> { ["SHADOW_LEVEL"] = "9", ["VOICE_VOLUME"] = "x" };
        // A value of 9 clamps to the upper bound 5, and an unparsable x falls back to the default
        // 3.
        Assert.Equal(5, GameConfig.Int(values, "SHADOW_LEVEL", 3, 0, 5));
        Assert.Equal(3, GameConfig.Int(values, "VOICE_VOLUME", 3, 0, 5));
    }

    [Fact]
    public void GameOptionsComeFromConfigAndGoBack()
    {
        var options = GameOptions.From(GameConfig.Parse("SHADOW_LEVEL 2\nMUSIC_VOLUME 0.3\nVOICE_VOLUME 4\nSOFTWARE_CURSOR 1"), new Size(1024, 768), false);
        Assert.Equal(new GameOptions(new Size(1024, 768), false, 2, 0.3, 4, true), options);
        Assert.Equal("SHADOW_LEVEL\t2\r\nMUSIC_VOLUME\t0.300\r\nVOICE_VOLUME\t4\r\nSOFTWARE_CURSOR\t1\r\n", GameConfig.Merge("", options.ConfigValues()));
        // Surrounding spaces and line ends are allowed. 640x480 is below the 800x600 floor, and a
        // third part or a word gives null.
        Assert.Equal(new Size(1920, 1080), GameOptions.ParseResolution(" 1920 x 1080\r\n"));
        Assert.Null(GameOptions.ParseResolution("640x480"));
        Assert.Null(GameOptions.ParseResolution("1024x768x2"));
        Assert.Null(GameOptions.ParseResolution("auto"));
    }

    [Fact]
    public void DisplaySettingsAreWrittenIntoMetin2Cfg()
    {
        var root = Path.Combine(Path.GetTempPath(), "daldaro-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            File.WriteAllText(Path.Combine(root, "metin2.cfg"), "SHADOW_LEVEL\t4\r\nWIDTH\t800\r\n");
            DisplaySettings.Write(root, true, 1920, 1080);
            // WIDTH is rewritten where it stood and SHADOW_LEVEL is kept. WINDOWED 0 for the true
            // argument, HEIGHT, BPP 32 and FREQUENCY 0 are appended.
            Assert.Equal("SHADOW_LEVEL\t4\r\nWIDTH\t1920\r\nWINDOWED\t0\r\nHEIGHT\t1080\r\nBPP\t32\r\nFREQUENCY\t0\r\n", File.ReadAllText(Path.Combine(root, "metin2.cfg")));
            // Only metin2.cfg remains in the folder, so writing leaves no other file beside it.
            Assert.Single(Directory.GetFiles(root));
            Assert.Throws<ArgumentOutOfRangeException>(() => DisplaySettings.Configure("", false, 1024, 500));
        }
        finally { Directory.Delete(root, true); }
    }
}
