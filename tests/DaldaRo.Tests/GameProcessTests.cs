/*
 * Checks GameProcess against real files and real child processes: VerifyInstalled on a temporary
 * folder whose files are written and changed between calls, and StartObserved on short-lived sleep
 * and sh commands, which must be on the path.
 */
using System.Diagnostics;

namespace DaldaRo.Tests;

public class GameProcessTests
{
    [Fact]
    public async Task VerifyInstalledRefusesChangedFilesAndKeepsPreservedOnes()
    {
        var root = Path.Combine(Path.GetTempPath(), "daldaro-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            var release = UpdateEngineTests.Release(1, UpdateEngineTests.Entry("Jalnelia.exe", "game"), UpdateEngineTests.Entry("metin2.cfg", "WIDTH 800", true));
            var progress = new Progress<UpdateProgress>();
            File.WriteAllText(Path.Combine(root, "Jalnelia.exe"), "game");
            // This throws while metin2.cfg is still missing, so a preserved entry still has to
            // exist.
            await Assert.ThrowsAsync<InvalidDataException>(() => GameProcess.VerifyInstalled(root, release, progress, CancellationToken.None));
            File.WriteAllText(Path.Combine(root, "metin2.cfg"), "WIDTH 1920");
            // This passes although metin2.cfg says WIDTH 1920, not the listed WIDTH 800, because a
            // preserved file's content is not compared.
            await GameProcess.VerifyInstalled(root, release, progress, CancellationToken.None);
            await Assert.ThrowsAsync<InvalidDataException>(() => GameProcess.VerifyInstalled(root, release with { ExpiresAt = DateTimeOffset.UtcNow }, progress, CancellationToken.None));
            // gamf is as long as game, so this refusal comes from the hash and not from the size.
            File.WriteAllText(Path.Combine(root, "Jalnelia.exe"), "gamf");
            await Assert.ThrowsAsync<InvalidDataException>(() => GameProcess.VerifyInstalled(root, release, progress, CancellationToken.None));
        }
        finally { Directory.Delete(root, true); }
    }

    [Fact]
    public async Task StartObservedReturnsARunningGameAndReportsAnEarlyExit()
    {
        // sleep 5 outlives the 300 ms watch, so the process comes back still running, and it is
        // killed at once.
        using (var running = await GameProcess.StartObserved(new ProcessStartInfo("sleep", "5") { UseShellExecute = false }, CancellationToken.None, TimeSpan.FromMilliseconds(300)))
        { Assert.False(running.HasExited); running.Kill(); }
        // sh exits with 3 inside the two-second watch, and StartObserved reports this as
        // GameExitedException carrying that code.
        var exited = await Assert.ThrowsAsync<GameExitedException>(() => GameProcess.StartObserved(new ProcessStartInfo("sh", "-c \"exit 3\"") { UseShellExecute = false }, CancellationToken.None, TimeSpan.FromSeconds(2)));
        Assert.Equal(3, exited.ExitCodeValue);
    }
}
