// Stand-in for the game's update server: serves one release folder to the launcher on this
// machine. Start the launcher with DALDARO_UPDATE_ORIGIN=http://127.0.0.1:PORT/ to use it.
// The manifest is signed with update-private.pem, the private half of src/Assets/update-public.pem.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

if (args.Length < 1) { Console.Error.WriteLine("usage: UpdateServer <release folder> [port] [release number]"); return 2; }
var folder = Path.GetFullPath(args[0]);
int port = args.Length > 1 ? int.Parse(args[1]) : 8787;
long release = args.Length > 2 ? long.Parse(args[2]) : 1;
var byHash = new Dictionary<string, string>();
var files = new List<object>();
foreach (var path in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Order())
{
    var relative = Path.GetRelativePath(folder, path).Replace('\\', '/');
    string sha256;
    using (var input = File.OpenRead(path)) sha256 = Convert.ToHexStringLower(SHA256.HashData(input));
    byHash[sha256] = path;
    files.Add(new { path = relative, size = new FileInfo(path).Length, sha256, preserveExisting = relative == "metin2.cfg" });
}
var manifest = JsonSerializer.SerializeToUtf8Bytes(new { format = 1, release, version = "1.0." + release, expiresAt = DateTimeOffset.UtcNow.AddDays(1), files });
using var rsa = RSA.Create();
rsa.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "update-private.pem")));
var signature = rsa.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Release {release} ({files.Count} files from {folder}) at http://127.0.0.1:{port}/");
while (true)
{
    var context = await listener.GetContextAsync();
    var url = context.Request.Url!.AbsolutePath;
    Console.WriteLine($"{context.Request.HttpMethod} {url}");
    try
    {
        if (url == "/launcher/stable/manifest.json") await context.Response.OutputStream.WriteAsync(manifest);
        else if (url == "/launcher/stable/manifest.sig") await context.Response.OutputStream.WriteAsync(signature);
        else if (url.StartsWith("/launcher/stable/files/") && byHash.TryGetValue(url["/launcher/stable/files/".Length..], out var file))
        {
            context.Response.ContentLength64 = new FileInfo(file).Length;
            using var input = File.OpenRead(file);
            await input.CopyToAsync(context.Response.OutputStream);
        }
        else context.Response.StatusCode = 404;
    }
    catch (HttpListenerException ex) { Console.WriteLine("  " + ex.Message); }
    context.Response.Close();
}
