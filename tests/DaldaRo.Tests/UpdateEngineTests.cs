/*
 * Drives UpdateEngine without a network. A fresh 2048-bit RSA key signs each manifest, PublicPem
 * gives the engine its public half as a PEM, and Server answers the engine's HTTP requests from
 * memory. Each test instance works in its own temp root, which Dispose deletes.
 */
using System.Diagnostics;
using System.Formats.Asn1;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldaRo.Tests;

public class UpdateEngineTests : IDisposable
{
    /// <summary>
    /// One key is shared by the whole class: Signed signs with it and PublicPem exports it.
    /// </summary>
    static readonly RSA Key = new RSACryptoServiceProvider(2048);
    readonly string root = Path.Combine(Path.GetTempPath(), "daldaro-" + Guid.NewGuid().ToString("N"));
    public void Dispose() { if (Directory.Exists(root)) Directory.Delete(root, true); }

    /// <summary>The test key's public half as a SubjectPublicKeyInfo PEM, like update-public.pem.</summary>
    static string PublicPem()
    {
        var p = Key.ExportParameters(false);
        var rsaKey = new AsnWriter(AsnEncodingRules.DER);
        // WriteIntegerUnsigned adds a leading zero byte when the top bit is set, which
        // RsaPem.Unsigned strips again on import.
        using (rsaKey.PushSequence()) { rsaKey.WriteIntegerUnsigned(p.Modulus); rsaKey.WriteIntegerUnsigned(p.Exponent); }
        var info = new AsnWriter(AsnEncodingRules.DER);
        using (info.PushSequence())
        {
            // The rsaEncryption algorithm identifier with NULL parameters; RsaPem.ImportFromPem
            // skips this sequence and takes the key from the bit string after it.
            using (info.PushSequence()) { info.WriteObjectIdentifier("1.2.840.113549.1.1.1"); info.WriteNull(); }
            info.WriteBitString(rsaKey.Encode());
        }
        return "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(info.Encode()) + "\n-----END PUBLIC KEY-----\n";
    }
    internal static ReleaseFile Entry(string path, string body, bool preserve = false)
    {
        using var sha = SHA256.Create();
        // Size is the string length, which equals the UTF-8 byte count only for ASCII bodies like
        // these. The hash is lowercase hex of the UTF-8 bytes, the same form that names the files/
        // paths.
        return new(path, body.Length, BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(body))).Replace("-", "").ToLowerInvariant(), preserve);
    }
    /// <summary>
    /// The expiry is one day ahead, so a release built here is not refused as expired.
    /// </summary>
    internal static ReleaseManifest Release(long release, params ReleaseFile[] files) => new(1, release, "1.0." + release, DateTimeOffset.UtcNow.AddDays(1), files.ToList());
    static (byte[] data, byte[] signature) Signed(ReleaseManifest m)
    {
        // The signature covers these exact bytes, so changing any of them after signing must fail
        // verification.
        var data = JsonSerializer.SerializeToUtf8Bytes(m);
        return (data, Key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    /// <summary>The update server's paths, answered from memory; it counts the file downloads.</summary>
    sealed class Server : HttpMessageHandler
    {
        readonly Dictionary<string, byte[]> paths = [];
        public int Downloads;
        public void Serve(ReleaseManifest m, params string[] bodies)
        {
            (paths["/launcher/stable/manifest.json"], paths["/launcher/stable/manifest.sig"]) = Signed(m);
            // Bodies pair with manifest entries by position, so a body can differ from what its
            // entry's hash promises.
            for (int i = 0; i < bodies.Length; i++) paths["/launcher/stable/files/" + m.Files[i].Sha256] = Encoding.UTF8.GetBytes(bodies[i]);
        }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Every request under files/ is counted, whether it is found or not.
            if (request.RequestUri!.AbsolutePath.StartsWith("/launcher/stable/files/")) Downloads++;
            return Task.FromResult(paths.TryGetValue(request.RequestUri.AbsolutePath, out var body)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) } : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }
    async Task<ReleaseManifest> Update(Server server, List<string>? messages = null)
    {
        using var engine = new UpdateEngine(PublicPem(), server);
        // Each call builds a new engine, so a second Update sees only what the first left on disk.
        return await engine.Update(root, new Progress<UpdateProgress>(p => messages?.Add(p.Message)), CancellationToken.None);
    }

    [Fact]
    public async Task UpdateInstallsTheSignedReleaseOnceAndRefusesAnOlderOne()
    {
        var server = new Server();
        var game = Entry("Jalnelia.exe", "game");
        server.Serve(Release(2, game, Entry("pack/data.eix", "data"), Entry("metin2.cfg", "WIDTH 800", true)), "game", "data", "WIDTH 800");
        Directory.CreateDirectory(root);
        File.WriteAllText(Path.Combine(root, "metin2.cfg"), "WIDTH 1920");
        var messages = new List<string>();
        Assert.Equal(2, (await Update(server, messages)).Release);
        Assert.Equal("game", File.ReadAllText(Path.Combine(root, "Jalnelia.exe")));
        Assert.Equal("data", File.ReadAllText(Path.Combine(root, "pack", "data.eix")));
        Assert.Equal("WIDTH 1920", File.ReadAllText(Path.Combine(root, "metin2.cfg")));
        // The installed release number is recorded under .jalnelia-update.
        Assert.Equal("2", File.ReadAllText(Path.Combine(root, ".jalnelia-update", "installed-release")));
        // Two downloads for three entries: the preserved metin2.cfg already existed and still
        // reads WIDTH 1920.
        Assert.Equal(2, server.Downloads);
        Assert.Contains("İndiriliyor: Jalnelia.exe", messages);
        await Update(server);
        // A repeat Update of the installed release downloads nothing more.
        Assert.Equal(2, server.Downloads);
        server.Serve(Release(1, game), "game");
        // Release 1 is refused once release 2 is installed, even though its one file matches.
        await Assert.ThrowsAsync<InvalidDataException>(() => Update(server));
    }

    [Fact]
    public async Task UpdateRefusesABodyThatDoesNotMatchItsEntry()
    {
        var server = new Server();
        // gamf is as long as game, so it is written in full and only the hash check after the
        // download catches it.
        server.Serve(Release(1, Entry("Jalnelia.exe", "game")), "gamf");
        await Assert.ThrowsAsync<InvalidDataException>(() => Update(server));
        Assert.False(File.Exists(Path.Combine(root, "Jalnelia.exe")));
        // Download deletes the temp on a mismatch, so no .part file remains and nothing reaches
        // the target.
        Assert.Empty(Directory.GetFiles(Path.Combine(root, ".jalnelia-update"), "*.part"));
    }

    [Fact]
    public void VerifyManifestAcceptsOnlyAValidSignedList()
    {
        var key = PublicPem();
        var (data, signature) = Signed(Release(3, Entry("Jalnelia.exe", "game")));
        Assert.Equal(3, UpdateEngine.VerifyManifest(data, signature, key).Release);
        // Flipping one bit near the end of the JSON breaks the signature.
        data[data.Length - 2] ^= 1;
        Assert.Throws<InvalidDataException>(() => UpdateEngine.VerifyManifest(data, signature, key));
        // Each of these is properly signed but breaks a content rule: there is no Jalnelia.exe
        // entry, a second path differs only in case, Jalnelia.exe is marked preserved, or the
        // expiry passed a minute ago.
        foreach (var wrong in new[]
        {
            Release(3, Entry("other.exe", "x")),
            Release(3, Entry("Jalnelia.exe", "game"), Entry("JALNELIA.EXE", "game")),
            Release(3, Entry("Jalnelia.exe", "game", true)),
            Release(3, Entry("Jalnelia.exe", "game")) with { ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(-1) },
        })
        {
            (data, signature) = Signed(wrong);
            Assert.Throws<InvalidDataException>(() => UpdateEngine.VerifyManifest(data, signature, key));
        }
    }

    /// <summary>
    /// The refused forms are parent traversal, a backslash, drive-relative C:x, a reserved device
    /// name even with an extension, a segment ending in a space, the updater's own state folder,
    /// and daldaro.exe.
    /// </summary>
    [Theory]
    [InlineData("../Jalnelia.exe")]
    [InlineData("pack\\data.eix")]
    [InlineData("C:x")]
    [InlineData("pack/nul.txt")]
    [InlineData("pack /data.eix")]
    [InlineData(".jalnelia-update/installed-release")]
    [InlineData("daldaro.exe")]
    public void ValidatePathRefusesUnsafePaths(string path) => Assert.Throws<InvalidDataException>(() => UpdateEngine.ValidatePath(path));

    [Fact]
    public void TargetStaysInsideTheRootAndRefusesLinks()
    {
        Directory.CreateDirectory(root);
        Assert.Equal(Path.Combine(root, "pack", "data.eix"), UpdateEngine.Target(root, "pack/data.eix"));
        // ln makes pack a symbolic link to the temp folder, so this needs a Unix ln. Target then
        // refuses a path that passes through the link, although it leads to a real folder.
        using (var link = Process.Start("ln", $"-s \"{Path.GetTempPath()}\" \"{Path.Combine(root, "pack")}\"")) link!.WaitForExit();
        Assert.Throws<InvalidDataException>(() => UpdateEngine.Target(root, "pack/data.eix"));
    }
}
