/*
 * Builds the real launcher forms and inspects their control trees. All flattens every nested
 * control, depth first with each parent ahead of its children, so that tests can find controls by
 * their text. One test points XDG_DATA_HOME at a temp folder to check which saved choices the
 * launcher reads and writes.
 */
namespace DaldaRo.Tests;

/// <summary>The forms need an X display: run under xvfb-run.</summary>
public class WindowTests
{
    static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    [Fact]
    public void DesignPreviewShowsTheLauncherWithEveryActionOff()
    {
        using var window = new LauncherWindow(true);
        Assert.NotNull(window.Icon);
        Assert.Contains(All(window), c => c.Text == "ÖNİZLEME");
        // Buttons placed directly on the window are exempt. Every nested ButtonBase, which
        // includes check boxes and radio buttons, must be disabled.
        Assert.All(All(window).OfType<ButtonBase>().Where(b => b.Parent != window), b => Assert.False(b.Enabled));
    }

    [Fact]
    public void FullScreenChoiceAndInstallFolderAreReadAtStart()
    {
        var data = Path.Combine(Path.GetTempPath(), "daldaro-" + Guid.NewGuid().ToString("N"));
        var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        try
        {
            Directory.CreateDirectory(Path.Combine(data, "Rion2", "Launcher"));
            File.WriteAllText(Path.Combine(data, "Rion2", "Launcher", "install-path.txt"), "/srv/Rion2\n");
            using (var first = new LauncherWindow())
            {
                Assert.Contains(All(first), c => c.Text == "Kurulum: /srv/Rion2");
                ((CheckBox)All(first).Single(c => c.Text == "Tam ekran")).Checked = false;
            }
            Assert.Equal("windowed", File.ReadAllText(Path.Combine(data, "Rion2", "Launcher", "display-mode.txt")));
            using var second = new LauncherWindow();
            Assert.False(((CheckBox)All(second).Single(c => c.Text == "Tam ekran")).Checked);
        }
        finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved); Directory.Delete(data, true); }
    }

    [Fact]
    public void SettingsDialogSavesWhatWasChosenAndCancelKeepsTheResult()
    {
        var current = new GameOptions(new Size(1024, 768), false, 1, 0.7, 2, true);
        Size[] modes = [new(800, 600), new(1024, 768)];
        GameOptions Run(string? first, string last)
        {
            // Show rather than ShowDialog, so clicks can be performed without a modal loop.
            using var dialog = new SettingsDialog(current, modes, 1);
            dialog.Show();
            var buttons = All(dialog).OfType<Button>().ToList();
            if (first != null) buttons.Single(b => b.Text == first).PerformClick();
            buttons.Single(b => b.Text == last).PerformClick();
            return dialog.Result;
        }
        // Saving untouched options gives an equal value, and resetting then saving gives the
        // defaults. Vazgeç returns the very object passed in, even after a reset.
        Assert.Equal(current, Run(null, "KAYDET"));
        Assert.Equal(GameOptions.Defaults(false), Run("Varsayılanlar", "KAYDET"));
        Assert.Same(current, Run("Varsayılanlar", "Vazgeç"));
    }
}
