namespace DaldaRo;

public sealed partial class UpdateEngine
{
    async Task Download(ReleaseFile file, string temp, IProgress<UpdateProgress> progress, CancellationToken ct)
    {
        // Identical entries share one temp named by hash, so one already downloaded is kept.
        if (await Matches(temp, file, ct)) return;
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(origin, "launcher/stable/files/" + file.Sha256));
        request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        using (var input = await response.Content.ReadAsStreamAsync(ct))
        using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            var buffer = new byte[81920];
            long done = 0;
            int n;
            // A body longer than the listed size stops before it is written, and then fails the
            // check below like any other wrong body.
            while ((n = await input.ReadAsync(buffer, ct)) > 0 && done + n <= file.Size)
            {
                await output.WriteAsync(buffer, 0, n, ct);
                done += n;
                progress.Report(new UpdateProgress("İndiriliyor: " + file.Path, done, file.Size));
            }
        }
        if (await Matches(temp, file, ct)) return;
        File.Delete(temp);
        throw new InvalidDataException("İndirilen dosya doğrulanamadı: " + file.Path);
    }
}
