/*
 * Records for update progress, per-file entries with size, Sha256 string and preserve flag, and
 * release manifests.
 */
namespace DaldaRo;

public sealed record UpdateProgress(string Message, long Done, long Total);
public sealed record ReleaseFile(string Path, long Size, string Sha256, bool PreserveExisting = false);
public sealed record ReleaseManifest(int Format, long Release, string Version, DateTimeOffset ExpiresAt, List<ReleaseFile> Files);
