/*
 * Builds and runs a borderless, DPI-scaled launcher window that checks and updates the game files,
 * then starts and watches the game process. Check asks an update engine to bring the install
 * folder up to date and stores the verified release it returns; Play needs that release,
 * re-verifies the install, writes display settings and starts the game. The busy, launching and
 * gameActive flags keep these jobs from overlapping, and UpdateControls turns them into enabled
 * buttons. A shared progressEpoch counter makes progress reports from a finished or failed job
 * drop out instead of overwriting newer status text. User choices are kept as small text files
 * under the local application data folder.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DaldaRo;

public sealed class LauncherWindow : Form
{
    /// <summary>
    /// Paths of the three one-line preference files: install folder, display mode ("fullscreen" or
    /// "windowed") and resolution ("WxH" or "auto").
    /// </summary>
    readonly string installPreference, displayPreference, resolutionPreference;
    /// <summary>
    /// Install folder used by every update, settings and launch call; starts as a default under
    /// local application data and changes when the user picks a folder.
    /// </summary>
    string root;
    /// <summary>
    /// PEM text of the update public key, read from an embedded resource and handed to UpdateEngine
    /// on each check.
    /// </summary>
    readonly string key;
    readonly Image? scene;
    /// <summary>
    /// In preview mode no preferences are read or written, no check runs and every action button
    /// stays disabled.
    /// </summary>
    readonly bool preview;
    readonly Label status = Label("Güncellemeler kontrol ediliyor", Palette.Ink), detail = Label("Güvenli bağlantı kuruluyor...", Palette.Muted);
    readonly Label phase = Label("KONTROL", Palette.Gold), percentage = Label("", Palette.Muted);
    readonly Label location = Label("", Palette.Muted), heading = Label("MACERAN\nKALDIĞI YERDEN.", Palette.Ink);
    readonly Label caption = Label("Rion2 dünyasına tek bir adımla dön.", Palette.Muted);
    readonly Label edition = Label("WINDOWS İSTEMCİSİ  /  1.1.7", Palette.Muted);
    readonly GoldProgress bar = new();
    readonly GoldButton play = new() { Text = "OYUNA GİR", Enabled = false, AccessibleName = "Oyuna gir" };
    readonly Button check = new ActionButton { Text = "Güncelle", Glyph = ActionGlyph.Refresh, AccessibleName = "Güncellemeleri kontrol et" };
    readonly Button folder = new ActionButton { Text = "Klasör seç", Glyph = ActionGlyph.Folder, AccessibleName = "Kurulum klasörünü değiştir" };
    readonly Button openFolder = new ActionButton { Text = "Klasörü aç", Glyph = ActionGlyph.OpenFolder, AccessibleName = "Oyun klasörünü aç" };
    readonly Button options = new ActionButton { Text = "Ayarlar", Glyph = ActionGlyph.Gear, AccessibleName = "Oyun ayarları" };
    readonly Button website = Link("Web sitesi"), minimize = Link("_"), close = Link("×");
    readonly CheckBox fullscreen = new GoldCheckBox { Text = "Tam ekran", Checked = true, ForeColor = Palette.Ink };
    readonly Panel card = new() { BackColor = Palette.Surface };
    readonly PictureBox logo = new() { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent };
    /// <summary>
    /// Cancelled when the form closes or is disposed; its token is passed to the update, verify,
    /// start and watch calls so they stop with the window.
    /// </summary>
    readonly CancellationTokenSource stop = new();
    /// <summary>
    /// Every font made by LayoutContent, kept so layout passes can reuse them and Dispose can
    /// release them.
    /// </summary>
    readonly List<Font> fonts = [];
    bool busy, launching, gameActive, resourcesDisposed;
    /// <summary>
    /// Raised at the start and end of each job and on failure or close; a reporter only shows
    /// updates while its own epoch is still current.
    /// </summary>
    int progressEpoch;
    /// <summary>
    /// Release returned by the last successful check; null while checking or after a failure, which
    /// keeps the play button disabled.
    /// </summary>
    ReleaseManifest? verifiedRelease;

    [DllImport("user32.dll")] static extern bool ReleaseCapture();
    [DllImport("user32.dll")] static extern nint SendMessage(nint h, int m, nint w, nint l);

    public LauncherWindow(bool preview = false)
    {
        this.preview = preview;
        Text = "DaldaRo";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(14, 20, 18);
        ForeColor = Palette.Ink;
        AutoScaleMode = AutoScaleMode.None;
        DoubleBuffered = true;
        MaximizeBox = false;
        var app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rion2");
        installPreference = Path.Combine(app, "Launcher", "install-path.txt");
        displayPreference = Path.Combine(app, "Launcher", "display-mode.txt");
        resolutionPreference = Path.Combine(app, "Launcher", "resolution.txt");
        root = Path.Combine(app, "Game");
        if (!preview)
        {
            try
            {
                // Fullscreen stays on unless the saved file reads exactly "windowed" after
                // trimming. This runs before the CheckedChanged handler is attached, so loading it
                // does not write the file back.
                fullscreen.Checked = !File.Exists(displayPreference) || File.ReadAllText(displayPreference).Trim() != "windowed";
                if (File.Exists(installPreference))
                {
                    var saved = File.ReadAllText(installPreference).Trim();
                    // Only a rooted saved path replaces the default root, so a relative
                    // or empty entry is ignored.
                    if (Path.IsPathRooted(saved)) root = saved;
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        var asm = Assembly.GetExecutingAssembly();
        using (var iconStream = asm.GetManifestResourceStream("DaldaRo.Assets.app.ico"))
            Icon = new Icon(iconStream!);
        using (var keyStream = asm.GetManifestResourceStream("DaldaRo.Assets.update-public.pem")!)
        using (var keyReader = new StreamReader(keyStream)) key = keyReader.ReadToEnd();
        using (var logoStream = asm.GetManifestResourceStream("DaldaRo.Assets.logo.png")!)
        using (var source = Image.FromStream(logoStream)) logo.Image = new Bitmap(source);
        using (var sceneStream = asm.GetManifestResourceStream("DaldaRo.Assets.background.png")!)
        using (var originalScene = Image.FromStream(sceneStream)) scene = new Bitmap(originalScene);
        Controls.AddRange([logo, heading, caption, edition, website, minimize, close, card]);
        card.Controls.AddRange([status, detail, phase, percentage, bar, play, check, folder, openFolder, options, fullscreen, location]);
        status.AutoEllipsis = detail.AutoEllipsis = location.AutoEllipsis = true;
        location.Text = preview ? "Kurulum: seçtiğin oyun klasörü" : "Kurulum: " + root;
        phase.TextAlign = percentage.TextAlign = ContentAlignment.MiddleRight;
        close.AccessibleName = "Launcher'ı kapat";
        minimize.AccessibleName = "Simge durumuna küçült";
        website.Click += (_, _) => Open("https://www.game-portal.example/");
        close.Click += (_, _) => Close();
        minimize.Click += (_, _) => WindowState = FormWindowState.Minimized;
        check.Click += async (_, _) => await Check();
        options.Click += (_, _) => OpenSettings();
        play.Click += async (_, _) => await Play();
        openFolder.Click += (_, _) =>
        {
            try { Directory.CreateDirectory(root); Open(root); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Failure("Oyun klasörü açılamadı."); }
        };
        folder.Click += async (_, _) =>
        {
            // The folder cannot change while a check, launch or running game is using the current
            // root.
            if (busy || launching || gameActive) return;
            using var picker = new FolderBrowserDialog { Description = "Mevcut Rion2 klasörünü veya yeni kurulum klasörünü seç", SelectedPath = root };
            if (picker.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(installPreference)!);
                // The choice is saved before root is switched, so a failed write leaves the old
                // folder in effect; a new check then runs against the new folder.
                File.WriteAllText(installPreference, picker.SelectedPath);
                root = picker.SelectedPath;
                location.Text = "Kurulum: " + root;
                await Check();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Failure("Kurulum klasörü kaydedilemedi."); }
        };
        // Besides user clicks, this also fires when OpenSettings copies the dialog's fullscreen
        // choice into the checkbox, so that choice is saved here too.
        fullscreen.CheckedChanged += (_, _) =>
        {
            if (preview) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(displayPreference)!);
                File.WriteAllText(displayPreference, fullscreen.Checked ? "fullscreen" : "windowed");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            { detail.Text = "Ekran tercihi kaydedilemedi; bu açılışta seçimin uygulanacak."; }
        };
        // Cancelling the token stops running work, and raising the epoch drops any progress report
        // still queued for the UI.
        FormClosing += (_, _) => { stop.Cancel(); progressEpoch++; };
        Shown += async (_, _) =>
        {
            if (!preview) { WebView2Runtime.EnsureAsync(); await Check(); }
        };
        FitWindow();
        if (preview)
        {
            status.Text = "Rion2 seni bekliyor";
            detail.Text = "Tasarım önizlemesi. Bu görünüm oyun başlatmaz.";
            phase.Text = "ÖNİZLEME";
            bar.Value = 1;
        }
        UpdateControls();
    }

    /// <summary>
    /// AutoSize is off so the bounds set in LayoutContent decide each label's size.
    /// </summary>
    static Label Label(string text, Color color) => new() { Text = text, ForeColor = color, BackColor = Color.Transparent, AutoSize = false };
    static Button Link(string text) => new TextLinkButton { Text = text, ForeColor = Palette.Ink, UseVisualStyleBackColor = false, FlatAppearance = { BorderSize = 0, MouseOverBackColor = Color.FromArgb(43, 47, 39), MouseDownBackColor = Color.FromArgb(55, 57, 45) } };
    void Open(string target)
    {
        // Mono's shell execute refuses folders and links on Linux, so there xdg-open is the shell.
        try { Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", $"\"{target}\"") { UseShellExecute = false } : new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or UnauthorizedAccessException) { Failure("Bağlantı veya klasör açılamadı."); }
    }
    void FitWindow()
    {
        var area = Screen.FromControl(this).WorkingArea;
        float dpi;
        using (var screen = Graphics.FromHwnd(IntPtr.Zero)) dpi = screen.DpiX;
        // The scale is the screen DPI factor, capped so the 1000×650 design plus a 32-pixel margin
        // fits the working area. At 144 DPI on a 1920×1040 area: min(1.5, 1.888, 1.551) = 1.5,
        // giving a 1500×975 client.
        float zoom = Math.Min(dpi / 96f, Math.Min((area.Width - 32) / 1000f, (area.Height - 32) / 650f));
        ClientSize = new Size((int)(1000 * zoom), (int)(650 * zoom));
        LayoutContent();
    }
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        if (card != null) LayoutContent();
    }

    void LayoutContent()
    {
        // Every position below is in 1000×650 design units, multiplied by the smaller of the two
        // axis ratios; at 1500×975 s is 1.5, so the card lands at (48, 592) sized 1404×334.
        float s = Math.Min(ClientSize.Width / 1000f, ClientSize.Height / 650f);
        if (s <= 0) return;
        void At(Control c, int x, int y, int w, int h) => c.SetBounds((int)(x * s), (int)(y * s), (int)(w * s), (int)(h * s));
        // Fonts are matched on scaled pixel size, style and family, so one is made per distinct
        // size and scale and reused on later passes at the same scale.
        Font Px(float px, FontStyle style = FontStyle.Regular, string family = "Segoe UI")
        {
            var cached = fonts.FirstOrDefault(f => f.Size == px * s && f.Style == style && f.FontFamily.Name == family);
            if (cached != null) return cached;
            var font = new Font(family, px * s, style, GraphicsUnit.Pixel);
            fonts.Add(font);
            return font;
        }
        At(edition, 38, 22, 400, 25);
        At(website, 742, 15, 110, 34); At(minimize, 872, 15, 40, 34); At(close, 925, 15, 40, 34);
        At(logo, 31, 72, 320, 160); At(heading, 48, 230, 580, 96); At(caption, 50, 336, 570, 26);
        At(card, 32, 395, 936, 223);
        At(status, 26, 25, 630, 32); At(phase, 685, 25, 221, 25); At(detail, 26, 69, 566, 27);
        At(percentage, 607, 69, 40, 27); At(bar, 26, 108, 620, 6); At(play, 675, 67, 232, 60);
        At(check, 26, 128, 146, 38); At(folder, 184, 128, 146, 38); At(openFolder, 342, 128, 146, 38); At(options, 500, 128, 146, 38);
        At(fullscreen, 686, 140, 190, 26); At(location, 26, 183, 870, 24);
        foreach (var text in new Control[] { detail, location, website, fullscreen })
            text.Font = Px(text == location ? 13 : 15);
        openFolder.Font = options.Font = folder.Font = check.Font = Px(14);
        percentage.Font = phase.Font = edition.Font = Px(12, FontStyle.Bold);
        status.Font = Px(23, FontStyle.Bold); heading.Font = Px(36, FontStyle.Bold, "Georgia");
        caption.Font = Px(16); play.Font = Px(18, FontStyle.Bold);
        minimize.Font = close.Font = Px(23);
        Invalidate();
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if (scene == null || ClientSize.Width == 0 || ClientSize.Height == 0)
        { e.Graphics.Clear(BackColor); return; }
        // The larger ratio scales the image to cover the whole client area, and the overflow is
        // centred off-screen. A 1920×1080 image in 1000×650 gets z ≈ 0.602, so it is drawn about
        // 1156 wide starting near x = −78.
        float z = Math.Max((float)ClientSize.Width / scene.Width, (float)ClientSize.Height / scene.Height);
        float w = scene.Width * z, h = scene.Height * z;
        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        e.Graphics.DrawImage(scene, (ClientSize.Width - w) / 2, (ClientSize.Height - h) / 2, w, h);
        // A horizontal gradient darkens the left side, then a vertical one darkens toward the
        // bottom, so text over the image stays readable.
        using var brush = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle,
            Color.FromArgb(228, 9, 17, 16), Color.FromArgb(30, 9, 17, 16), 0f);
        using var underside = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle,
            Color.FromArgb(5, 9, 15, 14), Color.FromArgb(248, 9, 15, 14), 90f);
        e.Graphics.FillRectangle(brush, ClientRectangle);
        e.Graphics.FillRectangle(underside, ClientRectangle);
        using var ring = new Pen(Palette.Edge);
        e.Graphics.DrawRectangle(ring, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Only left presses in the top 9% of the client height are passed to the native calls; at
        // 650 pixels high that is the top 58.5 pixels.
        if (e.Button == MouseButtons.Left && e.Y < ClientSize.Height * 0.09)
        { ReleaseCapture(); SendMessage(Handle, 161, 2, 0); }
    }

    static bool GameRunning()
    {
        // The launcher's own process id is skipped in case it matches the game's process name.
        // Each found process is disposed, and the loop stops at the first one still running.
        int current = Environment.ProcessId;
        foreach (var process in Process.GetProcessesByName("Rion2"))
            using (process) { if (process.Id != current && !process.HasExited) return true; }
        return false;
    }

    void UpdateControls()
    {
        // Playing needs a verified release and no job in progress; the label shows the busiest
        // state, with gameActive taking priority over launching and launching over busy.
        play.Enabled = !preview && verifiedRelease != null && !busy && !launching && !gameActive;
        play.Text = gameActive ? "OYUN AÇIK" : launching ? "BAŞLATILIYOR" : busy ? "HAZIRLANIYOR" : "OYUNA GİR";
        check.Enabled = folder.Enabled = options.Enabled = fullscreen.Enabled = !preview && !busy && !launching && !gameActive;
        // The open-folder button is only disabled in preview, so it stays usable during checks and
        // while the game runs.
        if (preview) openFolder.Enabled = false;
    }

    Size? SavedResolution()
    {
        // Null means no saved or readable resolution, which makes Play derive a size from the
        // primary display.
        try { return File.Exists(resolutionPreference) ? GameOptions.ParseResolution(File.ReadAllText(resolutionPreference)) : null; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    void OpenSettings()
    {
        if (preview || busy || launching || gameActive) return;
        GameOptions current;
        // If the game config cannot be read, the dialog opens with defaults but keeps the current
        // fullscreen choice.
        try { current = GameOptions.From(GameConfig.Read(root), SavedResolution(), fullscreen.Checked); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { current = GameOptions.Defaults(fullscreen.Checked); }
        // The dialog gets the same layout scale as this window so both look the same size.
        float zoom = Math.Min(ClientSize.Width / 1000f, ClientSize.Height / 650f);
        using var dialog = new SettingsDialog(current, WindowsDisplay.PrimaryModes(), zoom);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        var selected = dialog.Result;
        try
        {
            GameConfig.Write(root, selected.ConfigValues());
            Directory.CreateDirectory(Path.GetDirectoryName(resolutionPreference)!);
            // Written as e.g. "1600x900", or "auto" when the dialog has no fixed resolution.
            File.WriteAllText(resolutionPreference, selected.Resolution is { } size ? $"{size.Width}x{size.Height}" : "auto");
            fullscreen.Checked = selected.Fullscreen;
            detail.Text = "Ayarlar kaydedildi. Oyun bir sonraki açılışında bu ayarlarla başlar.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { Failure("Ayarlar kaydedilemedi. Oyun klasörüne yazma iznini kontrol et."); }
    }

    void Failure(string message)
    {
        // Raising the epoch keeps late progress reports from the failed job from replacing this
        // message.
        progressEpoch++;
        phase.Text = "KONTROL GEREKİYOR";
        status.Text = "İşlem tamamlanamadı";
        detail.Text = message;
        bar.Indeterminate = false;
        percentage.Text = "";
    }

    /// <summary>
    /// Progress&lt;T&gt; runs the callback on the context it was created on, so the label updates
    /// here happen on the UI thread.
    /// </summary>
    IProgress<UpdateProgress> Reporter(int epoch) => new Progress<UpdateProgress>(p =>
    {
        if (IsDisposed || stop.IsCancellationRequested || epoch != progressEpoch) return;
        // The phase is picked from the message prefix: download prefixes map to İNDİRME, verify
        // prefixes to DOĞRULAMA, and anything else to KONTROL.
        bool download = p.Message.StartsWith("İndiriliyor:") || p.Message.StartsWith("Dosya ");
        bool verify = p.Message.StartsWith("Dosyalar doğrulanıyor:") || p.Message.StartsWith("Başlatma kontrolü:");
        phase.Text = download ? "İNDİRME" : verify ? "DOĞRULAMA" : "KONTROL";
        status.Text = launching ? "Oyun başlatılmaya hazırlanıyor"
            : download ? "Oyun dosyaları indiriliyor" : verify ? "Oyun dosyaları doğrulanıyor"
            : "Güncellemeler kontrol ediliyor";
        detail.Text = p.Message;
        bar.Indeterminate = p.Total <= 0;
        // With a known total the bar shows a fraction and a clamped percent, e.g. Done 3 of Total
        // 8 gives 0.375 and "%37"; a total of zero or less makes the bar indeterminate.
        if (p.Total > 0) { bar.Value = (double)p.Done / p.Total; percentage.Text = $"%{Math.Clamp((int)(100.0 * p.Done / p.Total), 0, 100)}"; }
        else percentage.Text = "";
    });

    async Task Check()
    {
        if (busy || launching || gameActive) return;
        busy = true;
        // The old release is cleared first so Play stays disabled until this check succeeds.
        verifiedRelease = null;
        UpdateControls();
        int epoch = ++progressEpoch;
        try
        {
            if (GameRunning()) throw new IOException("Güncelleme kontrolü için önce oyunu kapat.");
            // A non-empty DALDARO_UPDATE_ORIGIN environment variable sets the update origin URI;
            // otherwise null is passed.
            using var updater = new UpdateEngine(key, null, Environment.GetEnvironmentVariable("DALDARO_UPDATE_ORIGIN") is { Length: > 0 } origin ? new Uri(origin) : null);
            verifiedRelease = await updater.Update(root, Reporter(epoch), stop.Token);
            // Raising the epoch after success drops queued reports so they cannot overwrite the
            // ready state set below.
            progressEpoch++;
            status.Text = "Rion2 seni bekliyor";
            detail.Text = "Tüm dosyalar doğrulandı. Sürüm " + verifiedRelease.Version;
            phase.Text = "OYUN HAZIR";
            bar.Indeterminate = false; bar.Value = 1; percentage.Text = "%100";
        }
        catch (OperationCanceledException) when (!stop.IsCancellationRequested) { Failure("Bağlantı zaman aşımına uğradı. Yeniden kontrol et."); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { if (!stop.IsCancellationRequested) Failure(ex.Message); }
        finally
        {
            busy = false;
            if (!IsDisposed) UpdateControls();
        }
    }
    async Task Play()
    {
        // Play relies on the release from the last check; the install is verified again against it
        // before each start.
        if (verifiedRelease is null || busy || launching || gameActive) return;
        launching = true;
        UpdateControls();
        try
        {
            if (GameRunning()) throw new IOException("Oyun zaten açık.");
            await GameProcess.VerifyInstalled(root, verifiedRelease, Reporter(++progressEpoch), stop.Token);
            progressEpoch++;
            phase.Text = "AÇILIŞ";
            status.Text = "Oyun açılıyor";
            detail.Text = "Windows oyun penceresini hazırlıyor...";
            bar.Indeterminate = true;
            percentage.Text = "";
            var display = WindowsDisplay.PrimaryPixels();
            var resolution = SavedResolution();
            // Without a saved resolution, fullscreen uses the display size (at least 800×600), and
            // windowed uses 80×100 pixels less, capped at 1280×720. A 1024×768 display gives
            // 944×668 windowed; a 1920×1080 display gives 1280×720.
            DisplaySettings.Write(root, fullscreen.Checked,
                resolution?.Width ?? (fullscreen.Checked ? Math.Max(800, display.Width) : Math.Min(1280, Math.Max(800, display.Width - 80))),
                resolution?.Height ?? (fullscreen.Checked ? Math.Max(600, display.Height) : Math.Min(720, Math.Max(600, display.Height - 100))));
            var process = await GameProcess.StartObserved(GameProcess.StartInfo(root), stop.Token);
            // gameActive is set before launching is cleared so the controls move straight to the
            // game-open state.
            gameActive = true;
            launching = false;
            UpdateControls();
            status.Text = "Oyun işlemi başlatıldı";
            detail.Text = "İyi oyunlar. Launcher'ı açık bırakabilirsin.";
            phase.Text = "OYUN AÇIK";
            bar.Indeterminate = false;
            bar.Value = 1;
            // Refresh reloads the process data, so MainWindowHandle is current; the launcher
            // minimizes only if the game already shows a window.
            process.Refresh();
            if (process.MainWindowHandle != IntPtr.Zero) WindowState = FormWindowState.Minimized;
            // The watch runs without being awaited, so Play finishes and its finally block clears
            // launching while the game keeps running.
            _ = WatchGame(process);
        }
        catch (OperationCanceledException) { }
        catch (GameExitedException ex)
        {
            // GameExitedException and Win32Exception get messages that point to the install
            // folder; other failures show their own message unless the window is closing.
            Failure(ex.Message + " Klasörü açıp syserr.txt dosyasını kontrol et.");
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            Failure($"Windows oyunu açamadı (hata {ex.NativeErrorCode}). Klasörü açıp Rion2.exe dosyasını kontrol et.");
        }
        catch (Exception ex) { if (!stop.IsCancellationRequested) Failure(ex.Message); }
        finally
        {
            launching = false;
            if (!IsDisposed) UpdateControls();
        }
    }

    async Task WatchGame(Process process)
    {
        try
        {
            // Waits until the game exits or the window closes; a close-time cancellation ends the
            // watch without touching controls.
            await process.WaitForExitAsync(stop.Token);
            if (IsDisposed || stop.IsCancellationRequested) return;
            gameActive = false;
            if (process.ExitCode != 0)
            {
                WindowState = FormWindowState.Normal;
                // The exit code is shown as eight hex digits, so −1 appears as 0xFFFFFFFF; the
                // launcher window is restored so the error can be seen.
                Failure($"Oyun kapandı (kod: 0x{(uint)process.ExitCode:X8}). Klasörü açıp syserr.txt dosyasını kontrol et.");
            }
            else
            {
                status.Text = "Yeniden görüşmek üzere";
                detail.Text = "Oyuna tekrar girebilir veya güncellemeleri kontrol edebilirsin.";
                phase.Text = "OYUN KAPALI";
            }
            UpdateControls();
        }
        catch (OperationCanceledException) { }
        finally { process.Dispose(); }
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes the cleanup run once; the token is cancelled before it is disposed, so
        // running jobs see the cancellation first.
        if (disposing && !resourcesDisposed)
        {
            resourcesDisposed = true;
            stop.Cancel();
            scene?.Dispose(); logo.Image?.Dispose();
            foreach (var font in fonts) font.Dispose();
            stop.Dispose();
        }
        base.Dispose(disposing);
    }
}
