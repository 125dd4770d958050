/*
 * Starts the game executable from the install root and watches it briefly to catch early exits,
 * and checks installed files against a release manifest before launch. StartObserved returns the
 * running process only if it survives the observation window; VerifyInstalled stops at an expired
 * manifest or the first mismatched file.
 */
using System.Diagnostics;

namespace DaldaRo;

public sealed class GameExitedException(int exitCode) : IOException($"Oyun başlatma sırasında çıktı (çıkış kodu {exitCode}).")
{ public int ExitCodeValue { get; } = exitCode; }

public static class GameProcess
{
    public static ProcessStartInfo StartInfo(string root) => new(UpdateEngine.Target(root, "Jalnelia.exe"))
    { WorkingDirectory = Path.GetFullPath(root), UseShellExecute = true };

    public static async Task<Process> StartObserved(ProcessStartInfo info,
        CancellationToken ct, TimeSpan? observation = null)
    {
        ct.ThrowIfCancellationRequested();
        // From here the process is disposed on any failure, including cancellation; once returned,
        // the caller owns it.
        var process = Process.Start(info) ?? throw new IOException("Windows oyun işlemini başlatamadı.");
        try
        {
            var clock = Stopwatch.StartNew();
            var duration = observation ?? TimeSpan.FromSeconds(5);
            // Polls every 150 ms for the window, five seconds unless given; the check after the
            // loop catches an exit during the last delay.
            while (clock.Elapsed < duration)
            {
                ct.ThrowIfCancellationRequested();
                if (process.HasExited) throw new GameExitedException(process.ExitCode);
                await Task.Delay(150, ct).ConfigureAwait(false);
            }
            if (process.HasExited) throw new GameExitedException(process.ExitCode);
            return process;
        }
        catch { process.Dispose(); throw; }
    }

    public static async Task VerifyInstalled(string root, ReleaseManifest release, IProgress<UpdateProgress> progress, CancellationToken ct)
    {
        if (release.ExpiresAt <= DateTimeOffset.UtcNow)
            throw new InvalidDataException("Güncelleme doğrulamasının süresi doldu. Yeniden kontrol et.");
        int index = 0;
        foreach (var file in release.Files)
        {
            ct.ThrowIfCancellationRequested();
            var path = UpdateEngine.Target(root, file.Path);
            progress.Report(new UpdateProgress("Başlatma kontrolü: " + file.Path, ++index, release.Files.Count));
            // Existing files marked to be preserved are skipped, so their local contents may
            // differ; a missing one is still checked.
            if (file.PreserveExisting && File.Exists(path)) continue;
            if (!await UpdateEngine.Matches(path, file, ct)) throw new InvalidDataException("Bir oyun dosyası eksik veya değişmiş. Güncellemeleri kontrol et.");
        }
    }
}
