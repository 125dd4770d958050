/*
 * Keeps a game folder in step with a signed release list and makes sure the WebView2 runtime is
 * present before the launcher window runs. UpdateEngine downloads a manifest and its RSA
 * signature, verifies both, and checks every listed path. It then compares each listed file with
 * the disk, downloads the changed ones into a cache folder, and swaps them in beside their
 * targets. A receipt file holds the release number so that older releases are refused later.
 * WebView2Runtime looks for the runtime in the registry and, if it is absent, runs a downloaded
 * bootstrapper only after two separate signature checks.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DaldaRo;

public sealed partial class UpdateEngine:IDisposable
{
    /// <summary>
    /// Default server; the constructor's testOrigin replaces it, and relative request paths resolve
    /// against whichever one is chosen.
    /// </summary>
    public static readonly Uri Origin=new("https://indir.jalnelia.example/");
    readonly HttpClient http;
    readonly string publicKey;
    readonly Uri origin;

    public UpdateEngine(string key,HttpMessageHandler? handler=null,Uri? testOrigin=null)
    {
        publicKey=key;
        origin=testOrigin??Origin;
        // With redirects off, a 3xx answer reaches EnsureSuccessStatusCode in Small and throws
        // instead of being followed elsewhere. A caller-supplied handler replaces this default.
        http=new(handler??new HttpClientHandler{AllowAutoRedirect=false});
        http.Timeout=TimeSpan.FromSeconds(40);
        http.DefaultRequestHeaders.UserAgent.ParseAdd("DaldaRo/1.0");
    }

    /// <summary>
    /// The signature is checked over the raw bytes before any JSON is parsed, so unsigned content
    /// never reaches the deserializer.
    /// </summary>
    public static ReleaseManifest VerifyManifest(byte[] data,byte[] signature,string key)
    {
        // The same limits that Small enforces are checked again here, because this method is
        // public and static and can receive bytes from any source.
        if(data.Length>2*1024*1024||signature.Length>1024)throw new InvalidDataException("Güncelleme listesi çok büyük.");
        using var rsa=RSA.Create();
        rsa.ImportFromPem(key);
        if(!rsa.VerifyData(data,signature,HashAlgorithmName.SHA256,RSASignaturePadding.Pkcs1))throw new InvalidDataException("Güncelleme imzası doğrulanamadı.");
        var m=JsonSerializer.Deserialize<ReleaseManifest>(data,new JsonSerializerOptions{PropertyNameCaseInsensitive=true})??throw new InvalidDataException("Güncelleme listesi okunamadı.");
        // A valid list needs format 1, a release of at least 1, a version, an expiry still in the
        // future, and between 1 and 10000 file entries.
        if(m.Format!=1||m.Release<1||string.IsNullOrWhiteSpace(m.Version)||m.ExpiresAt<DateTimeOffset.UtcNow||m.Files==null||m.Files.Count<1||m.Files.Count>10000)throw new InvalidDataException("Güncelleme listesi geçersiz veya süresi dolmuş.");
        var safe=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach(var f in m.Files)
        {
            if(f==null)throw new InvalidDataException("Boş dosya girdisi.");
            ValidatePath(f.Path);
            // Paths are compared case-insensitively, so "A.dll" and "a.dll" count as duplicates.
            // Sizes may be 0 to 20 GiB, the hash must be 64 lowercase hex characters, and only one
            // named path may set PreserveExisting.
            if(!safe.Add(f.Path)|| f.Size<0||f.Size>21474836480||!Regex.IsMatch(f.Sha256??"","^[a-f0-9]{64}$")||(f.PreserveExisting&&f.Path!="metin2.cfg"))throw new InvalidDataException("Dosya bilgileri geçersiz.");
        }
        if(!safe.Contains("Jalnelia.exe"))throw new InvalidDataException("Oyun dosyası listede yok.");
        return m;
    }

    public static void ValidatePath(string path)
    {
        // Only relative forward-slash paths pass, with no drive, backslash, control character or
        // wildcard. At most 220 characters are allowed.
        if(string.IsNullOrEmpty(path)||path.Length>220||path.Contains('\\')||path.Contains(':')||path.StartsWith('/')||path.Any(c=>c<' '||"<>\"|?*".Contains(c)))throw new InvalidDataException("Güvenli olmayan dosya yolu.");
        foreach(var part in path.Split('/'))
        {
            // The stem is the text before the first dot, so "CON.txt" and "com1.log" are refused
            // as reserved device names.
            var stem=part.Split('.')[0];
            // Names beginning ".jalnelia" are refused so that listed files cannot collide with the
            // update cache or with the install copies.
            if(part is ""or"."or".."||part.EndsWith(' ')||part.EndsWith('.')||Regex.IsMatch(stem,"^(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9])$",RegexOptions.IgnoreCase)||part.StartsWith(".jalnelia",StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Güvenli olmayan dosya yolu.");
        }
        // The running launcher cannot replace itself.
        if(path.Equals("DaldaRo.exe",StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Başlatıcı oyun güncellemesiyle değiştirilemez.");
    }

    public static string Target(string root,string relative)
    {
        ValidatePath(relative);
        // Without a final separator, a sibling such as "...\Rion2EVIL" would pass a text-prefix check.
        root=Path.GetFullPath(root);
        var target=Path.GetFullPath(Path.Combine(root,relative));
        // With root C:\G, "C:\G\data\x" passes and "C:\G2\x" fails. The loop then walks from the
        // target up to the drive root and rejects any existing link along the way.
        if(!target.StartsWith(root+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Dosya oyun klasörü dışında.");
        // Existing leaf and ancestors must not be file or folder links.
        for(var current=target;current!=null;current=Path.GetDirectoryName(current))
            if((File.Exists(current)||Directory.Exists(current))&&(File.GetAttributes(current)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Oyun yolunda bağlantılı klasör var.");
        return target;
    }

    async Task<byte[]> Small(string path,int max,CancellationToken ct)
    {
        // The path is relative, so the origin decides the host.
        using var request=new HttpRequestMessage(HttpMethod.Get,new Uri(origin,path));
        request.Headers.CacheControl=new System.Net.Http.Headers.CacheControlHeaderValue{NoCache=true};
        using var response=await http.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,ct);
        response.EnsureSuccessStatusCode();
        // Reading the body gets its own 60-second limit. It is linked to the caller's token, so
        // either one cancels the read.
        using var timeout=CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(TimeSpan.FromSeconds(60));
        using var input=await response.Content.ReadAsStreamAsync(timeout.Token);
        using var ms=new MemoryStream();
        var buffer=new byte[8192];
        int n;
        while((n=await input.ReadAsync(buffer,timeout.Token))>0)
        {
            // The size is checked before each write, so the buffer never grows beyond max. For the
            // signature, the 1025th byte already throws.
            if(ms.Length+n>max)throw new InvalidDataException("Güncelleme yanıtı çok büyük.");
            ms.Write(buffer,0,n);
        }
        return ms.ToArray();
    }

    public static async Task<bool> Matches(string path,ReleaseFile f,CancellationToken ct)
    {
        // A missing file or a size mismatch returns false before any hashing work is done.
        if(!File.Exists(path)||new FileInfo(path).Length!=f.Size)return false;
        using var input=File.OpenRead(path);
        // ToHexString gives uppercase text while the manifest holds lowercase, so the comparison
        // ignores case.
        return Convert.ToHexString(await SHA256.HashDataAsync(input,ct)).Equals(f.Sha256,StringComparison.OrdinalIgnoreCase);
    }

    public async Task<ReleaseManifest> Update(string root,IProgress<UpdateProgress> progress,CancellationToken ct)
    {
        Directory.CreateDirectory(root);
        var cache=Path.Combine(root,".jalnelia-update");
        // Probes root through Target, which throws if root or any of its ancestors is a link.
        Target(root,"pack/root");
        if(Directory.Exists(cache)&&(File.GetAttributes(cache)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Güncelleme klasörü bağlantı olamaz.");
        Directory.CreateDirectory(cache);
        var lockPath=Path.Combine(cache,"update.lock");
        if(File.Exists(lockPath)&&(File.GetAttributes(lockPath)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Kilit dosyası bağlantı olamaz.");
        // The handle stays open until the method returns. FileShare.None makes a second concurrent
        // update fail here instead of racing this one.
        using var updateLock=new FileStream(lockPath,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None);
        progress.Report(new UpdateProgress("Güncellemeler kontrol ediliyor...",0,0));
        var data=await Small("launcher/stable/manifest.json",2*1024*1024,ct);
        var signature=await Small("launcher/stable/manifest.sig",1024,ct);
        var m=VerifyManifest(data,signature,publicKey);
        var receipt=Path.Combine(cache,"installed-release");
        if(File.Exists(receipt)&&(File.GetAttributes(receipt)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Sürüm dosyası bağlantı olamaz.");
        // A stale or tampered mirror must not move active players backwards.
        if(File.Exists(receipt)&&long.TryParse(await File.ReadAllTextAsync(receipt,ct),out long installed)&&m.Release<installed)throw new InvalidDataException("Eski bir sürüme dönüş reddedildi.");
        var pending=new List<(ReleaseFile file,string temp,string target)>();
        int index=0;
        foreach(var f in m.Files)
        {
            var target=Target(root,f.Path);
            progress.Report(new UpdateProgress("Dosyalar doğrulanıyor: "+f.Path,++index,m.Files.Count));
            // A preserved file that already exists is kept even when its hash differs.
            if(f.PreserveExisting&&File.Exists(target))continue;
            if(await Matches(target,f,ct))continue;
            // Temp files are named by hash, so identical files in the list share one download. For
            // that reason, the final deletion uses Distinct.
            var temp=Path.Combine(cache,f.Sha256+".part");
            if(File.Exists(temp)&&(File.GetAttributes(temp)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("İndirme dosyası bağlantı olamaz.");
            pending.Add((f,temp,target));
        }
        long size=pending.Sum(p=>p.file.Size);
        var drive=new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))!);
        // Keep enough room for temp files, replacement copies and normal system use.
        if(size*2+256L*1024*1024>drive.AvailableFreeSpace)throw new IOException("Kurulum için yeterli boş disk alanı yok.");
        index=0;
        // Every download completes before the first target is replaced, so a failed download
        // leaves the installed files untouched.
        foreach(var p in pending)
        {
            progress.Report(new UpdateProgress($"Dosya {++index}/{pending.Count}: {p.file.Path}",0,p.file.Size));
            await Download(p.file,p.temp,progress,ct);
        }
        foreach(var p in pending)
        {
            ct.ThrowIfCancellationRequested();
            // Checked again right before writing, in case a link appeared after the first pass.
            Target(root,p.file.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(p.target)!);
            // Copy beside the target first so a crash cannot leave a half-written executable or asset.
            var copy=p.target+".jalnelia-install-"+Guid.NewGuid().ToString("N");
            // Copy rather than Move leaves the temp file in place for other entries that share the
            // same hash. Move with overwrite then replaces the target.
            try{File.Copy(p.temp,copy,false);File.Move(copy,p.target,true);}
            finally{if(File.Exists(copy))File.Delete(copy);}
        }
        // The receipt is written only after every replacement succeeds, so an interrupted run
        // keeps the older release number.
        await File.WriteAllTextAsync(receipt,m.Release.ToString(),ct);
        foreach(var p in pending.Select(p=>p.temp).Distinct())File.Delete(p);
        progress.Report(new UpdateProgress("Güncel. Oyuna girebilirsin.",1,1));
        return m;
    }

    /// <summary>
    /// Releases the HttpClient, which also disposes the handler it was given.
    /// </summary>
    public void Dispose()=>http.Dispose();
}

public static class WebView2Runtime
{
    const string ClientKey=@"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
    const string Bootstrapper="https://go.microsoft.com/fwlink/p/?LinkId=2124703";

    [DllImport("wintrust.dll",ExactSpelling=true)]
    private static extern int WinVerifyTrust(IntPtr hwnd,ref Guid action,IntPtr data);

    // WINTRUST_ACTION_GENERIC_VERIFY_V2 over a WINTRUST_FILE_INFO; the layout follows the native pointer size.
    private static bool SignatureValid(string file)
    {
        // fileAt is 3*p+12 rounded up to a multiple of p. With p=8 this gives fileAt 40 and size
        // 88; with p=4 it gives 24 and 52.
        int p=IntPtr.Size,fileAt=(3*p+12+p-1)/p*p,size=fileAt+5*p+8;
        var path=Marshal.StringToHGlobalUni(file);
        var info=Marshal.AllocHGlobal(4*p);
        var data=Marshal.AllocHGlobal(size);
        try
        {
            // Both blocks are zeroed in 4-byte steps, which works because 4*p and size are always
            // multiples of 4.
            for(int i=0;i<4*p;i+=4)Marshal.WriteInt32(info,i,0);
            for(int i=0;i<size;i+=4)Marshal.WriteInt32(data,i,0);
            // The first field of each structure is its own byte size, and the file path pointer
            // sits at offset p.
            Marshal.WriteInt32(info,0,4*p);
            Marshal.WriteIntPtr(info,p,path);
            Marshal.WriteInt32(data,0,size);
            // At 3*p the field is set to 2, and at 3*p+8 it is set to 1, the
            // file-choice value that makes fileAt read as a WINTRUST_FILE_INFO pointer.
            Marshal.WriteInt32(data,3*p,2);
            Marshal.WriteInt32(data,3*p+8,1);
            Marshal.WriteIntPtr(data,fileAt,info);
            var action=new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
            // Zero means the file's signature verified.
            return WinVerifyTrust(IntPtr.Zero,ref action,data)==0;
        }
        finally{Marshal.FreeHGlobal(data);Marshal.FreeHGlobal(info);Marshal.FreeHGlobal(path);}
    }

    public static bool Installed()
    {
        // The WebView2 bootstrapper records the installed Runtime under this client key.
        foreach(var (root,path) in new[]{(Registry.LocalMachine,@"SOFTWARE\WOW6432Node\"+ClientKey),(Registry.LocalMachine,@"SOFTWARE\"+ClientKey),(Registry.CurrentUser,@"Software\"+ClientKey)})
        {
            try
            {
                using var key=root.OpenSubKey(path);
                if(key?.GetValue("pv") is string version&&version.Length>0&&version!="0.0.0.0")return true;
            }
            catch(Exception ex)when(ex is System.Security.SecurityException or UnauthorizedAccessException or IOException){}
        }
        return false;
    }

    public static async Task EnsureAsync()
    {
        if(Installed())return;
        // Uses a fixed name in the temp folder, and File.Create overwrites any earlier copy.
        var installer=Path.Combine(Path.GetTempPath(),"Jalnelia-WebView2Setup.exe");
        try
        {
            using(var http=new HttpClient{Timeout=TimeSpan.FromMinutes(2)})
            using(var output=File.Create(installer))
            using(var input=await http.GetStreamAsync(Bootstrapper))
                await input.CopyToAsync(output);
            // While this read handle is held, no other writer can change the file between the
            // checks and the start.
            using var hold=new FileStream(installer,FileMode.Open,FileAccess.Read,FileShare.Read);
            // Reads the certificate embedded in the file's signature.
            using var cert=new X509Certificate2(X509Certificate.CreateFromSignedFile(installer));
            // Both WinVerifyTrust and the subject's organization line must pass. The name is split
            // into lines and each trailing carriage return is trimmed before comparing.
            if(SignatureValid(installer)&&cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\n').Any(r=>r.TrimEnd('\r')=="O=Microsoft Corporation"))
                Process.Start(new ProcessStartInfo(installer,"/silent /install"){UseShellExecute=false,CreateNoWindow=true})?.Dispose();
        }
        // Network or signature problems must not stop the launcher.
        catch(Exception ex)when(ex is HttpRequestException or IOException or UnauthorizedAccessException or TaskCanceledException or CryptographicException or System.ComponentModel.Win32Exception){}
    }
}

internal static class Program
{
    [STAThread]
    static void Main()
    {
        // WinForms needs one single-threaded apartment and standard message pump; never run it on the pool or MTA.
        ApplicationConfiguration.Initialize();
        // Run blocks on the message loop and returns when this window closes, which ends Main.
        Application.Run(new LauncherWindow(false));
    }
}
