using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Speech;
using Microsoft.Win32;

namespace ZalsaRia.Desktop;

public partial class App : Application, IAppCommands
{
    /// <summary>
    /// Named with the "Local\" prefix, so it is one instance per Windows session, not one per
    /// machine.
    /// </summary>
    private Mutex? _singleInstance;
    private LocalStore _store = null!;
    private IDesktopVoice? _voice;
    private ClipPlayer _clips = null!;
    private VoicePackVoice? _premium;
    private ServerClipVoice? _serverClips;
    private VoicePack? _pack;
    private AnnouncementQueue? _queue;
    private ZalsaRiaClient? _client;
    private System.Windows.Threading.DispatcherTimer? _planTimer;
    private System.Windows.Threading.DispatcherTimer? _closingTimer;
    private System.Windows.Threading.DispatcherTimer? _connectionTimer;
    private ConnectionWatch _watch = null!;
    private ConnectionClipStore? _connectionClips;
    private ClosingWindow? _closingWindow;
    private TrayIcon _tray = null!;
    private PaymentToast _toast = null!;
    private EventWaitHandle? _showRequest;
    private AppUpdater? _updater;
    private MainWindow? _window;
    private string _serverUrl = "";
    private CentsMode _cents;

    private const string DeveloperContact = "5490000000000";

    public static readonly List<HandledEvent> Recent = new();

    private PremiumVoiceStatus _premiumStatus =
        new(PremiumVoiceState.Unavailable, null, 0);

    /// <summary>
    /// A loaded pack always reports Ready, whatever the stored status says. The stored status only
    /// describes the time before a pack is loaded.
    /// </summary>
    public PremiumVoiceStatus PremiumVoice =>
        Volatile.Read(ref _pack) is { } pack
            ? new PremiumVoiceStatus(
                PremiumVoiceState.Ready, VoiceNames.Display(pack.Index.Voice), 0)
            : Volatile.Read(ref _premiumStatus);

    private void SetPremiumStatus(PremiumVoiceStatus status)
    {
        // Exchange returns the status it replaced. The window is refreshed only when that differs
        // (!=) from the new one, so repeated identical reports don't queue redraws.
        if (Interlocked.Exchange(ref _premiumStatus, status) != status)
            Dispatcher.BeginInvoke(() => _window?.Refresh());
    }

    private bool _repairing;

    private async Task RepairAsync()
    {
        // ShowDialog below pumps messages, so another token rejection can arrive while the pairing
        // dialog is open. This flag keeps it to a single dialog.
        if (_repairing) return;
        _repairing = true;
        try
        {
            _store.DeleteToken();
            var pairing = new PairingWindow(new Uri(_serverUrl));
            if (pairing.ShowDialog() != true || pairing.Token is null) return;
            _store.WriteToken(pairing.Token);
            // Only reached with a new token written, so the client retries at once instead of
            // waiting for its own backoff.
            await _client!.RetryNowAsync();
        }
        finally { _repairing = false; }
    }

    public string Version
        => PackageInfo.Version ?? _updater?.CurrentVersion
           ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "?";

    /// <summary>
    /// Checks for an update right now (the tray menu and About both): a version
    /// in <paramref name="status"/> when there is one, so the button can say
    /// what happened instead of just going quiet.
    /// </summary>
    public async Task CheckForUpdatesAsync(Action<string> status)
    {
        // A packaged copy never runs AppUpdater (see below), so checking here would report nothing
        // useful.
        if (PackageInfo.IsPackaged)
        {
            status(StoreStrings.UpdatesFromStore(Language));
            return;
        }
        status(Strings.UpdateChecking);
        if (_updater is null)
        {
            status(Strings.UpdateNotInstalled);
            return;
        }
        // This callback fires only when an update is found, and names the version being installed.
        var result = await _updater.CheckNowAsync(v => status(string.Format(Strings.UpdateInstalling, v)));
        var said = result switch
        {
            AppUpdater.CheckResult.UpToDate => string.Format(Strings.UpdateLatest, Version),
            AppUpdater.CheckResult.Failed => Strings.UpdateFailed,
            AppUpdater.CheckResult.NotInstalled => Strings.UpdateNotInstalled,
            _ => null, // found one: it restarts into it
        };
        if (said is not null) status(said);
    }

    private void CheckForUpdatesFromTray()
    {
        ShowWindow();
        _window?.CheckForUpdatesInSettings();
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Velopack's install and update hooks end the process here; a normal start goes on.
        Velopack.VelopackApp.Build().Run();

        // "first" is true only for the process that created the mutex. The mutex stays held until
        // ExitAsync releases it.
        _singleInstance = new Mutex(true, "Local\\ZalsaRia.Desktop", out var first);
        if (!first)
        {
            // A second launch is almost always a tap on a notification, and a
            // windowless process can't put anything on the screen: hand the
            // request to the one that's running instead of saying we are.
            if (PackageInfo.LaunchedFromToast
                && EventWaitHandle.TryOpenExisting(ShowRequestName, out var handle))
            {
                // Wakes the wait registered at startup in the running instance, which then shows
                // its window.
                handle.Set();
                handle.Dispose();
            }
            else
            {
                MessageBox.Show(
                    UiStrings.Es.AlreadyRunning,
                    Brand.Name);
            }

            Shutdown();
            return;
        }

        // Auto-reset, so each Set from a second launch wakes exactly one wait and the event
        // re-arms itself.
        _showRequest = new EventWaitHandle(false, EventResetMode.AutoReset, ShowRequestName);
        // The wait is not one-shot (last argument false), so every later launch is heard too. The
        // callback runs on a pool thread, hence the hop to the dispatcher.
        ThreadPool.RegisterWaitForSingleObject(_showRequest, (_, _) =>
        {
            Dispatcher.BeginInvoke(ShowWindow);
        }, null, Timeout.Infinite, false);

        DispatcherUnhandledException += (_, ex) =>
        {
            // Marking it handled keeps the process alive. Without it WPF ends the app on any
            // unhandled UI exception.
            ex.Handled = true;
            LocalStore.Log($"unhandled: {ex.Exception}");
            _tray?.ShowBalloon(Brand.Name, Strings.Recovered, System.Windows.Forms.ToolTipIcon.Warning);
        };

        var config = AppConfig.Load();
        _serverUrl = config.ServerUrl;
        _store = new LocalStore();
        _cents = config.SpeakCents ? CentsMode.Spoken : CentsMode.Dropped;

        // The configured dev token is used only when nothing is stored, so a real paired token is
        // never overwritten.
        if (_store.ReadToken() is null && !string.IsNullOrWhiteSpace(config.DevDeviceToken))
            _store.WriteToken(config.DevDeviceToken);

        // No token and a cancelled pairing means there is nothing to connect with, so the app
        // exits.
        if (_store.ReadToken() is null)
        {
            var pairing = new PairingWindow(new Uri(config.ServerUrl));
            if (pairing.ShowDialog() != true || pairing.Token is null)
            {
                Shutdown();
                return;
            }
            _store.WriteToken(pairing.Token);
        }

        _voice = CreateVoice();
        LocalStore.Log($"voice: {_voice.Name} (language={Language}, has voice={_voice.Speaks(Language)}, rate={_store.State.SpeakingRate})");
        if (config.PremiumVoice) StartPremiumVoice(config.UpdateUrl);
        // Speaker is passed as a function, so each announcement picks the current voice chain.
        // Language and premium changes then apply without rebuilding the queue.
        _queue = new AnnouncementQueue(() => Speaker) { Muted = _store.State.Muted };
        _queue.Speaking += _ => SetSpeaking(1);
        _queue.Spoken += _ => SetSpeaking(-1);
        // Failed also decrements the speaking count, just like Spoken, so IsSpeaking is balanced
        // on errors too.
        _queue.Failed += (phrase, ex) =>
        {
            SetSpeaking(-1);
            LocalStore.Log($"speech failed: {ex.GetType().Name}: {ex.Message}");
            Dispatcher.Invoke(() =>
                _tray.ShowBalloon(Brand.Name, Strings.AudioFailed,
                    System.Windows.Forms.ToolTipIcon.Warning));
        };

        var options = new ZalsaRiaClientOptions
        {
            ServerUrl = new Uri(config.ServerUrl),
            AccessTokenProvider = () => Task.FromResult(_store.ReadToken()),
            FreshnessWindow = TimeSpan.FromSeconds(config.FreshnessWindowSeconds),
            VerbalizerProvider = () => Verbalizer,
            SpeakChannel = channel => Notices.Voice(channel),
        };
        _client = new ZalsaRiaClient(options, _store, _queue);

        _tray = new TrayIcon(_store.State.Muted, Strings);
        _tray.OpenRequested += ShowWindow;
        _tray.RepeatRequested += Repeat;
        _tray.TestRequested += TestSpeaker;
        _tray.MuteToggled += SetMuted;
        _tray.ExitRequested += () => _ = ExitAsync();
        _tray.UpdateRequested += CheckForUpdatesFromTray;
        _toast = new PaymentToast(_tray, ShowWindow);

        _client.Diagnostic += LocalStore.Log;
        _client.DeviceTokenRejected += () => Dispatcher.BeginInvoke(() => _ = RepairAsync());
        _client.DeviceInfoChanged += d =>
            Dispatcher.BeginInvoke(() =>
            {
                _tray.SetAccount(d.DisplayName);
                _window?.Refresh();
            });
        _client.StateChanged += s =>
            Dispatcher.BeginInvoke(() =>
            {
                LocalStore.Log($"state: {s}");
                _tray.SetState(s);
                _window?.Refresh();
                _watch.Update(ConnectionWatch.Of(s));
                CheckConnection();
                if (s is ConnectionState.Disconnected or ConnectionState.AuthorizationRequired or ConnectionState.SubscriptionRequired)
                    _tray.ShowBalloon(
                        Brand.Name + " · " + Strings.StateLabel(s),
                        Strings.StateDetail(s),
                        System.Windows.Forms.ToolTipIcon.Warning);
                if (s == ConnectionState.Connected) PrefetchConnectionClips();
            });
        _client.EventHandled += ev =>
            Dispatcher.BeginInvoke(() =>
            {
                LocalStore.Log($"event seq={ev.Announcement.Sequence} outcome={ev.Outcome} latency_ms={ev.EndToEndLatency.TotalMilliseconds:0}");
                lock (Recent)
                    TodayList.Add(Recent, ev);
                _window?.Refresh();
                if (PaymentNotice.ShouldShow(Notices.Screen(ev.Announcement.Channel), ev.Outcome))
                    _toast.Show(Strings.ToastTitle(ev.Announcement.Channel), ZalsaRia.Desktop.MainWindow.FormatAmount(ev.Announcement.Amount));
            });
        _client.TodayLoaded += today =>
            Dispatcher.BeginInvoke(() =>
            {
                int added;
                lock (Recent)
                    added = TodayList.Merge(Recent, today, DateTimeOffset.Now);
                // Refreshes only when the merge actually added entries.
                if (added > 0) _window?.Refresh();
            });
        _client.PlanLoaded += a => Dispatcher.BeginInvoke(() => _window?.Refresh());

        // The plan only moves once a day; checking now and then covers midnight
        // without anyone having to restart the app.
        _planTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        _planTimer.Tick += (_, _) =>
        {
            // Not awaited. The refresh shows what is already loaded, and PlanLoaded refreshes
            // again when a new plan arrives.
            _client.RefreshPlanAsync();
            _window?.Refresh();
        };
        _planTimer.Start();

        // The handlers above reach _watch only through BeginInvoke. These queued calls cannot run
        // before OnStartup yields at StartAsync, and by then _watch is set. The lambda re-reads
        // the user's notice choices on every use.
        _watch = new ConnectionWatch(() => config.ConnectionNotices with { Enabled = ConnectionNotices.Any });
        _watch.Update(LinkHealth.Up);
        _connectionTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _connectionTimer.Tick += (_, _) => CheckConnection();
        _connectionTimer.Start();

        _closingTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        _closingTimer.Tick += (_, _) => CheckClosing();
        _closingTimer.Start();
        if (!_voice.Speaks(Language))
            _tray.ShowBalloon(Strings.NoVoiceTitle, Strings.NoVoiceText, System.Windows.Forms.ToolTipIcon.Info);

        // A minimized start hides the window only after the first run; the very first launch
        // always shows it.
        var minimized = e.Args.Contains("--minimized") || PackageInfo.LaunchedAtStartup;
        if (!_store.State.FirstRunCompleted || !minimized)
            ShowWindow();

        // Left null for a packaged copy. CheckForUpdatesAsync relies on this and reports "not
        // installed" when no updater exists.
        _updater = PackageInfo.IsPackaged
            ? null // the Store updates this copy for us
            : new AppUpdater(config.UpdateUrl, LocalStore.Log);
        _updater?.Start();

        await _client.StartAsync();
    }

    private AnnouncementLanguage Language => AnnouncementLanguages.Parse(_store.State.Language);

    private IVoice Speaker
    {
        get
        {
            // Falls back to the system voice alone when the premium voice was never started, is
            // switched off, or the language has no pack.
            if (_premium is null || _serverClips is null || !_store.State.UsePremiumVoice || !HasPremium(Language))
                return _voice!;
            // Chain order: connection clips, then the pack (only once loaded), then server clips,
            // then the system voice. For a loaded Spanish pack that is clips, pack, server,
            // system.
            var server = new FallbackVoice(_serverClips, _voice!);
            var ready = Volatile.Read(ref _pack) is not null
                ? new FallbackVoice(_premium, server)
                : server;
            return _connectionClips is not null
                ? new FallbackVoice(_connectionClips, ready)
                : ready;
        }
    }

    /// <summary>
    /// Whether a "better voices" file exists for this language at all, so a
    /// language without one shows no such option instead of a button that
    /// leads nowhere.
    /// </summary>
    public static bool HasPremium(AnnouncementLanguage lang)
        => lang is AnnouncementLanguage.Es;

    /// <summary>
    /// The better voice is a downloaded file, not something already on the
    /// machine, so it gets a stand-in that can speak the moment it's asked:
    /// the connection clips first, then the pack, and the server asked last
    /// because it's the only one that can be slow. The 3-second rule is inside
    /// <c>ServerClipVoice</c> itself. Everything falls back to
    /// <see cref="_voice"/>, so nothing ever goes silent because of this.
    /// </summary>
    private void StartPremiumVoice(string downloadSite)
    {
        // Volume and rate are read through lambdas, so changes in SetVolume and SetRate reach clip
        // playback too.
        _clips = new ClipPlayer(() => _voice!.Volume, () => _voice!.Rate);
        _premium = new VoicePackVoice(() => Volatile.Read(ref _pack), _clips.PlayAsync);
        _serverClips = new ServerClipVoice(
            new System.Net.Http.HttpClient(),
            () => new Uri(_serverUrl.EndsWith('/') ? _serverUrl : _serverUrl + "/"),
            () => _store.ReadToken(),
            _clips.PlayAsync,
            notBefore: TimeSpan.FromSeconds(3),
            log: LocalStore.Log);
        // Must be set before UsePackFor below, which reads it to start the download.
        _downloadSite = downloadSite;
        // Declared before the pack is looked at, so an announcement arriving
        // before any pack is on disk still has the connection clips to play.
        _connectionClips = new ConnectionClipStore(
            LocalStore.VoicesDir, _serverClips.FetchAsync, _clips.PlayAsync, LocalStore.Log);
        UsePackFor(Language);
    }

    private string? _downloadSite;
    private AnnouncementLanguage? _packLanguage;
    private int _speaking;
    public bool IsSpeaking => Volatile.Read(ref _speaking) > 0;

    private void SetSpeaking(int delta)
    {
        // Clamped at zero, so an unmatched decrement cannot leave IsSpeaking false after the next
        // Speaking.
        if (Interlocked.Add(ref _speaking, delta) < 0)
            Interlocked.Exchange(ref _speaking, 0);
        Dispatcher.BeginInvoke(() => _window?.Refresh());
    }

    private void UsePackFor(AnnouncementLanguage lang)
    {
        // _premium is null when the premium voice was never started. Asking again for the same
        // language does nothing, which avoids a second download.
        if (_premium is null || _packLanguage == lang) return;
        _packLanguage = lang;
        // The old language's pack is released first. Until a new one loads, Speaker skips the pack
        // and uses the rest of the chain.
        Interlocked.Exchange(ref _pack, null)?.Dispose();
        SetPremiumStatus(new PremiumVoiceStatus(PremiumVoiceState.Unavailable, null, 0));
        if (!HasPremium(lang)) return;
        var name = VoicePackPlan.PackName(lang, AnnouncementMode.Standard);
        var path = Path.Combine(LocalStore.VoicesDir, name + ".zip");
        // A pack already on disk is loaded at once; the download below still runs.
        if (File.Exists(path)) LoadPack(path);
        // Copied to a local so the background task uses the value read here.
        var site = _downloadSite;
        if (!string.IsNullOrWhiteSpace(site))
            _ = Task.Run(async () =>
            {
                try
                {
                    // A long timeout because a pack is a large download. The client is disposed
                    // when the task ends.
                    using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(30) };
                    var downloader = new VoicePackDownloader(
                        http,
                        new Uri(site.EndsWith('/') ? site : site + "/"),
                        LocalStore.VoicesDir,
                        LocalStore.Log,
                        () =>
                        {
                            // Drops the loaded pack only if this language is still the current
                            // one, so a stale download never touches another language's pack.
                            if (_packLanguage == lang)
                                Interlocked.Exchange(ref _pack, null)?.Dispose();
                        });

                    // Progress is reported in steps of five percent, and only
                    // when the step changes.
                    var lastHeard = -1;
                    var pack = await downloader.EnsureAsync(name, CancellationToken.None, (done, total) =>
                    {
                        if (_packLanguage != lang) return;
                        // Rounded down to a multiple of five. Example: 1,234,567 of 10,000,000
                        // gives 12, which becomes 10. When total is 0 the result is 0.
                        var percent = total > 0 ? (int)(done * 100 / total) / 5 * 5 : 0;
                        if (percent == lastHeard) return;
                        lastHeard = percent;
                        SetPremiumStatus(new PremiumVoiceStatus(PremiumVoiceState.Downloading, null, percent));
                    });
                    // The language changed during the download; its result is dropped and the new
                    // language's status is left alone.
                    if (_packLanguage != lang) return;
                    SetPremiumStatus(new PremiumVoiceStatus(PremiumVoiceState.Unavailable, null, 0));
                    // Loads only if nothing is loaded yet, for example when no pack was on disk at
                    // start.
                    if (pack is not null && Volatile.Read(ref _pack) is null) LoadPack(pack);
                }
                catch (Exception ex) { LocalStore.Log($"voice pack: {ex.GetType().Name}: {ex.Message}"); }
            });
    }

    private void LoadPack(string path)
    {
        try
        {
            var pack = VoicePack.Open(path);
            // Swapped in atomically; the pack it replaces is disposed.
            Interlocked.Exchange(ref _pack, pack)?.Dispose();
            LocalStore.Log($"voice pack: {pack.Index.Voice}, {pack.Count} clips");
            Dispatcher.BeginInvoke(() => _window?.Refresh());
        }
        catch (Exception ex)
        {
            // A pack we can't read is worse than none: better to speak with the
            // system voice than to go quiet or garble a total.
            LocalStore.Log($"voice pack unreadable ({ex.GetType().Name}); using the Windows voice");
        }
    }

    private IDesktopVoice CreateVoice()
    {
        var state = _store.State;
        try
        {
            // OneCore is tried first, and SAPI is used only if its constructor throws.
            return new OneCoreVoice(state.VoiceName, Language, state.Volume, state.SpeakingRate);
        }
        catch (Exception ex)
        {
            LocalStore.Log($"OneCore voices unavailable ({ex.GetType().Name}); falling back to SAPI");
            return new SapiVoice(state.VoiceName, Language, state.Volume, state.SpeakingRate);
        }
    }

    public IDesktopVoice? Voice => _voice;
    public LocalStore Store => _store;
    /// <summary>
    /// Built on every read, so a change of language or cents mode applies to the next announcement.
    /// </summary>
    public VerbalizerOptions Verbalizer => new(_cents, true, AnnouncementMode.Standard, Language);
    public UiStrings Strings => UiStrings.For(Language);
    public ConnectionState State => _client!.State;
    public string? Account => _client!.Device?.DisplayName;
    public PlanStatus? Plan => _client!.Plan;
    public bool Muted => _queue!.Muted;

    public void Repeat() => _client!.RepeatLastAsync();
    public void RetryNow() => _client!.RetryNowAsync();

    private const string ShowRequestName = "Local\\ZalsaRia.Desktop.Show";

    private void ShowWindow()
    {
        if (_window is null)
        {
            _window = new MainWindow(this)
            {
                // The same CV as the tray, done once, so a screenshot, the
                // taskbar and alt-tab all tell people which app this is.
                Icon = TrayIcon.WindowIcon()
            };
            _window.Closed += (_, _) =>
            {
                // Cleared so the next ShowWindow builds a fresh window.
                _window = null;
                ShowCloseHintOnce();
            };
            _window.HiddenToTray += ShowCloseHintOnce;
        }

        _window.Refresh();
        _window.Show();
        if (_window.WindowState == WindowState.Minimized)
            _window.WindowState = WindowState.Normal;
        _window.Activate();

        if (!_store.State.FirstRunCompleted)
        {
            _store.State.FirstRunCompleted = true;
            _store.Save();
        }
    }

    /// <summary>
    /// The window disappearing is the right move for a till, but a tray icon
    /// alone is easy to miss: say so once.
    /// </summary>
    private void ShowCloseHintOnce()
    {
        if (_store.State.CloseHintShown) return;
        _tray.ShowBalloon(Brand.Name, Strings.StillRunning,
            System.Windows.Forms.ToolTipIcon.Info);
        _store.State.CloseHintShown = true;
        _store.Save();
    }

    public void SetMuted(bool muted)
    {
        _queue!.Muted = muted;
        _store.State.Muted = muted;
        _store.Save();
        _tray.SetMuted(muted);
        _window?.Refresh();
    }

    public void SetLanguage(AnnouncementLanguage lang)
    {
        _store.State.Language = AnnouncementLanguages.Code(lang);
        // The current voice cannot speak the new language, so one is picked for it. If still none,
        // VoiceName is stored as null.
        if (!_voice!.Speaks(lang)) _voice.SelectVoice(null, lang); // newly installed pack
        _store.State.VoiceName = _voice.Speaks(lang) ? _voice!.CurrentVoiceName : null;
        _store.Save();
        UsePackFor(lang);
        // The connection clips are per language too, so a till that is
        // already connected fetches the set for the new language now.
        if (_client!.State == ConnectionState.Connected) PrefetchConnectionClips();
        LocalStore.Log($"language: {lang} voice={_voice.CurrentVoiceName} has voice={_voice.Speaks(lang)}");

        _tray.SetStrings(Strings);
        _window?.ApplyStrings();
        _window?.Refresh();
    }

    public void RecheckVoices()
    {
        var lang = Language;
        if (_voice!.Speaks(lang)) return;
        _voice.SelectVoice(_store.State.VoiceName, lang);
        if (!_voice.Speaks(lang)) return;
        _store.State.VoiceName = _voice.CurrentVoiceName;
        _store.Save();
        LocalStore.Log($"voice: found {_voice.CurrentVoiceName} for {lang} after re-check");
        _window?.Refresh();
    }

    public void SetRate(double rate)
    {
        _voice!.Rate = rate;
        _store.State.SpeakingRate = rate;
        _store.Save();
    }

    public void SetPremiumVoice(bool use)
    {
        _store.State.UsePremiumVoice = use;
        _store.Save();
        LocalStore.Log("premium voice: " + (use ? "on" : "off"));
        _window?.Refresh();
    }

    public void SetVoice(string name)
    {
        // Picking a system voice turns the premium voice off; otherwise Speaker would keep using
        // the pack and the choice would not be heard.
        _store.State.UsePremiumVoice = false;
        _voice!.SelectVoice(name, Language);
        _store.State.VoiceName = _voice.CurrentVoiceName;
        _store.Save();
        _window?.Refresh();
    }

    public void SetVolume(int volume)
    {
        _voice!.Volume = volume;
        _store.State.Volume = volume;
        _store.Save();
    }

    public void SetClosing(bool enabled, TimeOnly at)
    {
        var state = _store.State;
        var formatted = ClosingSchedule.Format(at);
        // Moving the time later than now must not make it fire again *today* -
        // but moving it earlier than now must still be able to fire today,
        // which is exactly what someone testing this does. Marking today as
        // done whenever they changed the time is what kept the clock dead
        // until tomorrow while they were waiting for it.
        if (enabled && (!state.ClosingEnabled || state.ClosingTime != formatted)
            && TimeOnly.FromDateTime(DateTime.Now) < at)
            state.LastClosingDay = DateOnly.FromDateTime(DateTime.Now).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        state.ClosingEnabled = enabled;
        state.ClosingTime = formatted;
        _store.Save();
        LocalStore.Log("closing: " + (enabled ? "on at " + formatted : "off"));
    }

    public void TestClosing() => RunClosingAsync(test: true);

    public ConnectionNoticePreferences ConnectionNotices =>
        _store.State.ConnectionNotices ??= new ConnectionNoticePreferences();

    public void SetConnectionNotice(
        ConnectionNoticeKind kind, bool? voice = null, bool? screen = null)
    {
        ConnectionNotices.Set(kind, voice, screen);
        _store.Save();
        LocalStore.Log($"connection notice {kind}: voice {(ConnectionNotices.Voice(kind) ? "on" : "off")}, screen {(ConnectionNotices.Screen(kind) ? "on" : "off")}");
    }

    private void CheckConnection()
    {
        if (_watch.Tick() is not { } kind) return;
        var options = ConnectionNotices;
        LocalStore.Log($"connection notice: {kind} (state {_client!.State})");

        if (options.Screen(kind))
        {
            var strings = Strings;
            if (kind == ConnectionNoticeKind.Lost)
                _toast.Show(strings.ConnectionLostTitle, strings.ConnectionLostText);
            else
                _toast.Show(strings.ConnectionRestoredTitle, strings.ConnectionRestoredText);
        }
        if (options.Voice(kind))
            _queue!.EnqueueAsync(ConnectionPhrase.Create(kind, Language));
    }

    /// <summary>
    /// Fetches the connection clips for the current language in the
    /// background, when there is a store for them and the language has a
    /// better voice at all.
    /// </summary>
    private void PrefetchConnectionClips()
    {
        var store = _connectionClips;
        if (store is null || !HasPremium(Language)) return;
        var lang = Language;
        // The language is captured here, so switching while the fetch runs does not change which
        // set is fetched.
        _ = Task.Run(() => store.PrefetchAsync(lang));
    }

    public NoticePreferences Notices =>
        _store.State.Notices ??= NoticePreferences.FromLegacy(_store.State.PaymentToastEnabled);

    public void SetNotice(string channel, bool? voice = null, bool? screen = null)
    {
        Notices.Set(channel, voice, screen);
        _store.Save();
        LocalStore.Log($"notice {channel}: voice {(Notices.Voice(channel) ? "on" : "off")}, screen {(Notices.Screen(channel) ? "on" : "off")}");
    }

    public void TestPaymentToast()
        => _toast.Show(Strings.PaymentToastTitle, ZalsaRia.Desktop.MainWindow.FormatAmount(24500));

    private void CheckClosing()
    {
        var state = _store.State;
        var now = DateTime.Now;
        // A missing or unreadable day becomes null, which IsDue receives as no previous closing.
        DateOnly? last = DateOnly.TryParseExact(state.LastClosingDay,
                "yyyy-MM-dd", out var parsed) ? parsed : null;

        if (!ClosingSchedule.IsDue(state.ClosingEnabled, ClosingSchedule.Parse(state.ClosingTime), now, last))
            return;

        // The day is recorded before running, so a slow or failing run is not started again on the
        // next 30-second tick.
        state.LastClosingDay = DateOnly.FromDateTime(now).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        _store.Save();
        _ = RunClosingAsync(test: false);
    }

    private async Task RunClosingAsync(bool test)
    {
        try
        {
            // The total comes from the server so the client and the panel add
            // the same numbers; the local list is used only when the server
            // has nothing for today.
            var now = DateTime.Now;
            var day = DateOnly.FromDateTime(now);
            var today = await _client!.GetTodayAsync();
            int count;
            decimal total;
            // Server totals count only when they are for the same local day; otherwise the local
            // list is summed.
            if (today is not null && today.Day == day)
            {
                count = today.Count;
                total = today.Total;
            }
            else
            {
                lock (Recent)
                {
                    var seen = TodayList.ForDay(Recent, now);
                    count = seen.Count;
                    total = seen.Sum(e => e.Announcement.Amount);
                }
            }
            LocalStore.Log($"closing{(test ? " (test)" : "")}: {count} transfer(s), source={(today is null ? "local" : "server")}");

            // Seconds are dropped; the summary shows hours and minutes only.
            var summary = new ClosingSummary(day, new TimeOnly(now.Hour, now.Minute), count, total);

            // Only one closing window at a time; a new run replaces any open one.
            _closingWindow?.Close();
            _closingWindow = new ClosingWindow(summary, Strings)
            {
                Icon = TrayIcon.WindowIcon()
            };
            _closingWindow.SeeListRequested += ShowWindow;
            _closingWindow.Closed += (_, _) => _closingWindow = null;
            _closingWindow.Show();
            _closingWindow.Activate();

            // When no phrase can be made for this count, only the window is shown. A test speaks
            // directly through Speaker rather than the queue, so the queue's mute does not apply
            // to it.
            if (ClosingPhrase.TryCreate(count, Language, out var phrase))
            {
                // A preview has to announce itself or it looks like nothing happened
                if (test)
                    await Speaker.SpeakAsync(phrase, CancellationToken.None);
                else
                    await _queue!.EnqueueAsync(phrase);
            }
        }
        catch (Exception ex)
        {
            LocalStore.Log($"closing failed: {ex.GetType().Name}: {ex.Message}");
            // Only a test reports the failure on screen; the scheduled run just logs it.
            if (test)
                _tray.ShowBalloon(Brand.Name, Strings.AudioFailed,
                    System.Windows.Forms.ToolTipIcon.Warning);
        }
    }

    /// <summary>
    /// Plays a sample announcement through the same voice the announcements
    /// use, so the settings audition the exact speaker they configure.
    /// </summary>
    public void TestSpeaker()
    {
        // async void would tear the process down on any synthesis failure:
        // surface it instead.
        _ = TestSpeakerAsync();
    }

    private async Task TestSpeakerAsync()
    {
        if (!AnnouncementPhrase.TryCreate(24500m, "ARS", Verbalizer, out var phrase))
            return;

        try
        {
            await Speaker.SpeakAsync(phrase, CancellationToken.None);
        }
        catch (Exception ex)
        {
            LocalStore.Log($"test speech failed: {ex.GetType().Name}: {ex.Message}");
            _tray.ShowBalloon(Brand.Name, Strings.AudioFailed,
                System.Windows.Forms.ToolTipIcon.Warning);
        }
    }

    public void OpenPanel()
    {
        try
        {
            var uri = new Uri(new Uri(_serverUrl), "/panel");
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LocalStore.Log("could not open the panel: " + ex.GetType().Name);
        }
    }

    public void ReportVoiceProblem()
    {
        // What the till is actually reading out, not a sample: a report about
        // the voice only helps if it can be heard against the exact text.
        HandledEvent? latest;
        lock (Recent)
            latest = Recent.Where(e => e.Phrase is not null).MaxBy(e => e.HandledAt);

        decimal amount;
        string? phrase;
        if (latest is not null)
        {
            amount = latest.Announcement.Amount;
            phrase = latest.Phrase;
        }
        else
        {
            // Nothing spoken this session: the report still needs to say what
            // was being read, so fall back on a sample that nobody sees - it
            // only feeds the opening message.
            amount = 24500m;
            phrase = AnnouncementPhrase.TryCreate(amount, "ARS", Verbalizer, out var sample)
                ? sample.Text : null;
        }

        // No text to report means nothing is opened.
        if (phrase is null) return;

        var url = VoiceFeedback.WhatsAppUrl(
            amount: amount,
            phrase: phrase,
            language: Language,
            appVersion: Version,
            number: DeveloperContact);

        try
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LocalStore.Log("could not open WhatsApp: " + ex.GetType().Name);
        }
    }

    public static void OpenSpeechSettings()
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ms-settings:speech") { UseShellExecute = true }); }
        catch (Exception ex) { LocalStore.Log("could not open speech settings: " + ex.GetType().Name); }
    }

    private async Task ExitAsync()
    {
        // Sources of new work (updater, timers, show requests, tray) stop first. Then the client,
        // then the queue that speaks its announcements, then the voices the queue uses.
        _updater?.Dispose();
        _planTimer?.Stop();
        _closingTimer?.Stop();
        _connectionTimer?.Stop();
        _showRequest?.Dispose();
        _tray?.Dispose();
        if (_client is not null) await _client.DisposeAsync();
        if (_queue is not null) await _queue.DisposeAsync();
        _voice?.Dispose();
        _clips?.Dispose();
        Interlocked.Exchange(ref _pack, null)?.Dispose();
        // ReleaseMutex must run on the owning thread. The awaits above resume on the captured
        // dispatcher context, the thread that took the mutex in OnStartup.
        _singleInstance?.ReleaseMutex();
        Shutdown();
    }
}
