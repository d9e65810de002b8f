/*
 * Shows the tray panel: a status banner, a plan card, the last payment, today's payment history,
 * and a settings view with notice, voice and general tabs. It reads everything it shows from
 * IAppCommands and the shared App.Recent list, and sends every user change back through
 * IAppCommands. The constructor fills the controls from stored state while _loading is true, so
 * the change handlers ignore those writes, and then applies the localized strings. Refresh
 * rebuilds each area in turn. Two storyboards animate the waveform bars, and SetSpeaking and
 * UpdateListenPulse make sure the speaking wave and the banner's listen pulse never run at the
 * same time.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalsaRia.ClientCore;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>The tray panel: now, last, today, and the one or two controls people
/// reach for. Most of it is a view of state the tray already has, so it asks
/// <see cref="IAppCommands"/> rather than owning any.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Every read of app state and every setting change goes through this object; the window itself
    /// only keeps view state.
    /// </summary>
    private readonly IAppCommands _app;
    /// <summary>
    /// Drives the bars of both Waveform and BannerWave while an announcement is playing; only
    /// SetSpeaking starts and stops it.
    /// </summary>
    private readonly Storyboard _wave = new() { RepeatBehavior = RepeatBehavior.Forever };
    /// <summary>
    /// A slower idle pulse for the BannerWave bars only, allowed to run just while _wave is
    /// stopped.
    /// </summary>
    private readonly Storyboard _listen = new() { RepeatBehavior = RepeatBehavior.Forever };
    /// <summary>
    /// Scale half of the sticker's transform group, kept in a field so SetSpeaking can animate the
    /// pop-in.
    /// </summary>
    private readonly ScaleTransform _stickerScale = new(1, 1);
    /// <summary>
    /// Banner built by the last RefreshStatus; BannerAction_Click reads its Action, so a click acts
    /// on the banner that is currently shown.
    /// </summary>
    private StatusBannerModel? _banner;
    /// <summary>
    /// True while code, not the user, is setting control values; every change handler returns early
    /// while it is set. It starts true so the constructor's assignments never call back into _app.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Tracks whether _wave is running, so Begin and Stop are only called when this state changes.
    /// </summary>
    private bool _waving;
    /// <summary>
    /// Tracks whether _listen is running, for the same reason.
    /// </summary>
    private bool _listening;
    /// <summary>
    /// Fixed culture used for uppercasing, dates and amounts, whatever the announcement language.
    /// </summary>
    static readonly System.Globalization.CultureInfo EsAr = System.Globalization.CultureInfo.GetCultureInfo("es-AR");
    /// <summary>
    /// One-based page of today's history. RefreshHistory overwrites it with the page number that
    /// TodayList.Page hands back.
    /// </summary>
    private int _historyPage = 1;

    /// <summary>
    /// Raised right after the window hides itself on minimize.
    /// </summary>
    public event Action? HiddenToTray;

    public MainWindow(IAppCommands app)
    {
        // Has to run first, because the named controls are only assigned once the XAML is loaded.
        InitializeComponent();
        _app = app;

        var state = app.Store.State;
        // Both volume sliders start at the stored value; _loading is still true, so Volume_Changed
        // ignores these assignments.
        VolumeSlider.Value = state.Volume;
        SettingsVolumeSlider.Value = state.Volume;
        // The startup checkbox reflects the actual startup registration rather than a stored
        // setting.
        StartupBox.IsChecked = StartupRegistration.IsEnabled();
        ClosingBox.IsChecked = state.ClosingEnabled;
        var notices = app.ConnectionNotices;
        VoiceLostBox.IsChecked = notices.LostVoice;
        ScreenLostBox.IsChecked = notices.LostScreen;
        VoiceRestoredBox.IsChecked = notices.RestoredVoice;
        ScreenRestoredBox.IsChecked = notices.RestoredScreen;
        // Sets the six channel notice checkboxes from _app.Notices.
        LoadNotices();
        foreach (var time in ClosingSchedule.Choices)
            ClosingTimeBox.Items.Add(ClosingSchedule.Format(time));
        // Parsing and then formatting turns the stored time into the same text the list items use.
        // If that text is not one of the Choices, it is appended so the saved value can still be
        // shown as selected.
        var saved = ClosingSchedule.Format(ClosingSchedule.Parse(state.ClosingTime));
        if (!ClosingTimeBox.Items.Contains(saved)) ClosingTimeBox.Items.Add(saved);
        ClosingTimeBox.SelectedItem = saved;
        // The time list can only be changed while closing is enabled; SaveClosing keeps this in
        // step with the toggle later on.
        ClosingTimeBox.IsEnabled = state.ClosingEnabled;
        ((AnnouncementLanguages.Parse(state.Language) switch
        { AnnouncementLanguage.Zh => LangZh, AnnouncementLanguage.Ko => LangKo, _ => LangEs }).IsChecked) = true;
        (state.SpeakingRate < 0.95 ? RateSlow : state.SpeakingRate > 1.05 ? RateFast : RateNormal).IsChecked = true;
        // Needs the bars from the XAML, so it runs after InitializeComponent and before anything
        // can start a storyboard.
        BuildWaveAnimation();
        // The sticker is scaled and then tilted by -4 degrees; only the scale part is animated.
        Sticker.RenderTransform = new TransformGroup
        {
            Children = { _stickerScale, new RotateTransform(-4) },
        };
        // Runs while _loading is still true, so nothing set here counts as a user change.
        ApplyStrings();
        // From here on, handler calls come from the user.
        _loading = false;

        StateChanged += (_, _) =>
        {
            // Minimizing hides the window to the tray instead of leaving it on the taskbar; any
            // other window state change is ignored.
            if (WindowState != WindowState.Minimized) return;
            Hide();
            HiddenToTray?.Invoke();
        };
        KeyDown += OnKeyDown;
        // Asks the app to recheck the installed voices every time the window is activated.
        Activated += (_, _) => _app.RecheckVoices();
    }

    /// <summary>
    /// Read from _app on each use and not cached, so the next ApplyStrings or Refresh picks up a
    /// language change.
    /// </summary>
    private UiStrings T => _app.Strings;
    private AnnouncementLanguage AnnounceLanguage => _app.Verbalizer.Language;

    /// <summary>Every piece of built-up chrome: headers, cards, history labels.
    /// </summary>
    public void ApplyStrings()
    {
        var t = T;
        // Sets the window's XmlLanguage to the announcement language's tag; WPF uses it for
        // language-sensitive text in the element tree.
        Language = XmlLanguage.GetLanguage(AnnouncementLanguages.Tag(AnnounceLanguage));
        SettingsButtonText.Text = t.Settings;
        AutomationProperties.SetName(VolumeSlider, t.Volume);
        AutomationProperties.SetName(SettingsVolumeSlider, t.Volume);
        RepeatText.Text = t.Repeat;
        StickerText.Text = t.Sticker;
        HistoryTitle.Text = Upper(t.Today);
        AutomationProperties.SetName(HistoryList, t.History);
        HistoryEmpty.Text = t.Empty;
        HistoryNewer.Content = t.Newer;
        HistoryOlder.Content = t.Older;

        SettingsTitle.Text = t.Settings;
        AutomationProperties.SetName(BackButton, t.Back);
        LanguageLabel.Text = t.Language;
        LanguageHelp.Text = t.LanguageHelp;
        VoiceLabel.Text = t.Voice;
        AutomationProperties.SetName(VoiceBox, t.Voice);
        TestButton.Content = t.Test;
        SoundedWrongButton.Content = t.SoundedWrong;
        SoundedWrongHint.Text = t.SoundedWrongHint;
        SpeedLabel.Text = t.Speed;
        RateSlow.Content = t.Slow;
        RateNormal.Content = t.Normal;
        RateFast.Content = t.Fast;
        StartupText.Text = t.Startup;

        TabNotices.Content = t.TabNotices;
        TabVoice.Content = t.TabVoice;
        TabGeneral.Content = t.TabGeneral;
        NoticesSection.Text = t.NoticesSection;
        NoticesHowHeader.Text = t.NoticesHow;
        NoticesVoiceHeader.Text = t.NoticesVoice;
        NoticesScreenHeader.Text = t.NoticesScreen;
        ChannelTransferText.Text = t.ChannelTransfer;
        ChannelQrText.Text = t.ChannelQr;
        ChannelLinkText.Text = t.ChannelLink;
        // On screen, each channel checkbox is labelled only by its row and column headers, so
        // every box gets an accessible name of the form "channel: column".
        foreach (var (label, voice, screen) in new[]
        {
            (t.ChannelTransfer, VoiceTransferBox, ScreenTransferBox),
            (t.ChannelQr, VoiceQrBox, ScreenQrBox),
            (t.ChannelLink, VoiceLinkBox, ScreenLinkBox)
        })
        {
            AutomationProperties.SetName(voice, $"{label}: {t.NoticesVoice}");
            AutomationProperties.SetName(screen, $"{label}: {t.NoticesScreen}");
        }
        NoticesHelp.Text = t.NoticesHelp;
        ToastHelp.Text = t.PaymentToastHelp;
        ToastTestButton.Content = t.Test;
        ClosingSection.Text = t.ClosingSection;
        ClosingToggleText.Text = t.ClosingToggle;
        ClosingHelp.Text = t.ClosingHelp;
        ClosingTimeLabel.Text = t.ClosingTime;
        AutomationProperties.SetName(ClosingTimeBox, t.ClosingTime);
        ClosingTimeHelp.Text = t.ClosingTimeHelp;
        ClosingTestButton.Content = t.Test;

        ConnectionSection.Text = t.ConnectionSection;
        ConnectionWhatHeader.Text = t.ConnectionWhat;
        ConnectionVoiceHeader.Text = t.NoticesVoice;
        ConnectionScreenHeader.Text = t.NoticesScreen;
        ConnectionLostText.Text = t.ConnectionLostRow;
        ConnectionRestoredText.Text = t.ConnectionRestoredRow;
        // The connection rows get the same kind of row and column names, joined with a middle dot.
        AutomationProperties.SetName(VoiceLostBox, $"{t.ConnectionLostRow} · {t.NoticesVoice}");
        AutomationProperties.SetName(ScreenLostBox, $"{t.ConnectionLostRow} · {t.NoticesScreen}");
        AutomationProperties.SetName(VoiceRestoredBox, $"{t.ConnectionRestoredRow} · {t.NoticesVoice}");
        AutomationProperties.SetName(ScreenRestoredBox, $"{t.ConnectionRestoredRow} · {t.NoticesScreen}");
        ConnectionHelp.Text = t.ConnectionHelp;

        CloseHintText.Text = t.CloseHint;
        OpenLogText.Text = t.OpenLog;
        UpdateButton.Content = t.TrayUpdate;
        // VersionLabel is a format string that takes the version as {0}.
        VersionText.Text = string.Format(t.VersionLabel, _app.Version);
        // Rebuilds both volume labels so they use the newly translated word for volume.
        UpdateVolumeText((int)VolumeSlider.Value);
    }

    public void Refresh()
    {
        // RefreshStatus has to run before RefreshAmount. The status refresh sets BannerWave's
        // visibility, and RefreshAmount then calls SetSpeaking, which checks that visibility to
        // decide on the listen pulse.
        RefreshStatus();
        RefreshPlan();
        RefreshAmount();
        RefreshHistory();
        RefreshSettings();
    }

    /// <summary>
    /// FindResource throws if no resource with the key exists, so every brush name used here must
    /// be defined.
    /// </summary>
    private Brush Res(string key) => (Brush)FindResource(key);

    private void RefreshStatus()
    {
        // The banner is built from the connection state, whether the current voice speaks the
        // announcement language, the mute flag and the account.
        _banner = StatusText.Banner(T, _app.State, _app.Voice.Speaks(AnnounceLanguage), _app.Muted, _app.Account);
        BannerTitle.Text = _banner.Title;
        BannerText.Text = _banner.Text;
        BannerAction.Content = _banner.ActionText;
        BannerAction.Visibility = _banner.HasAction ? Visibility.Visible : Visibility.Collapsed;

        // Each tone picks a strong brush for the glyph stroke and a soft brush for the background;
        // any other tone gets neutral ink on paper.
        var (color, soft) = _banner.Tone switch
        {
            BannerTone.Error => ("ErrBrush", "ErrSoftBrush"),
            BannerTone.Warn => ("WarnBrush", "WarnSoftBrush"),
            BannerTone.Ok => ("OkBrush", "OkSoftBrush"),
            _ => ("Ink900Brush", "Paper2Brush"),
        };
        StatusBanner.Background = Res(soft);
        BannerGlyph.Stroke = Res(color);
        // The wave glyph is a set of animated bars rather than a path, so it swaps with
        // BannerGlyph instead of setting Data.
        var waving = _banner.Glyph == ZalsaRia.Desktop.BannerGlyph.Wave;
        BannerWave.Visibility = waving ? Visibility.Visible : Visibility.Collapsed;
        BannerGlyph.Visibility = waving ? Visibility.Collapsed : Visibility.Visible;
        // Resolved by name, so every BannerGlyph value except Wave needs a Geometry resource
        // called "Glyph" followed by the value's name.
        if (!waving) BannerGlyph.Data = (Geometry)FindResource($"Glyph{_banner.Glyph}");
        // BannerWave may just have appeared or disappeared, so the idle pulse may need to start or
        // stop.
        UpdateListenPulse();

        AutomationProperties.SetName(StatusBanner, $"{_banner.Title}. {_banner.Text}");
        // When the banner has its own action button, Repeat drops to the secondary style at 40
        // high plus a 3 bottom margin, and otherwise uses the primary style at 43. Either way the
        // row stays 43 tall.
        RepeatButton.Style = (Style)FindResource(_banner.HasAction ? "CvSecondaryButton" : "CvSunButton");
        RepeatButton.Height = _banner.HasAction ? 40 : 43;
        RepeatButton.Margin = _banner.HasAction ? new Thickness(0, 0, 0, 3) : new Thickness(0);
        RepeatButton.VerticalAlignment = VerticalAlignment.Top;
    }

    /// <summary>The plan is a different thing from the connection banner, so it
    /// gets its own one-line card instead of fighting the banner for the same slot.
    /// </summary>
    private void RefreshPlan()
    {
        // A null card means there is nothing to show: the card collapses and none of its fields
        // are touched.
        var card = PlanText.Card(T, _app.Plan, _app.State, DateTime.Today);
        PlanCard.Visibility = card == null ? Visibility.Collapsed : Visibility.Visible;
        if (card == null) return;
        PlanTitle.Text = card.Title;
        PlanDetail.Text = card.Detail;
        // An empty detail is collapsed so the card shrinks to its title line.
        PlanDetail.Visibility = string.IsNullOrEmpty(card.Detail) ? Visibility.Collapsed : Visibility.Visible;
        PlanAction.Content = card.ActionText;
        // Any tone other than Warn or Error gets the Ok dot.
        PlanDot.Fill = Res(card.Tone switch
        {
            BannerTone.Warn => "WarnBrush",
            BannerTone.Error => "ErrBrush",
            _ => "OkBrush",
        });
        AutomationProperties.SetName(PlanCard, $"{card.Title}. {card.Detail}");
    }

    private void RefreshAmount()
    {
        var t = T;
        List<HandledEvent> events;
        // App.Recent is shared, so it is copied under its lock and all further work uses the copy,
        // which keeps the lock held only briefly.
        lock (App.Recent) events = App.Recent.ToList();
        // Takes the first entry, in App.Recent's order, with one of these four outcomes. Entries
        // with any other outcome never show as the last payment.
        var last = events.FirstOrDefault(e => e.Outcome is EventOutcome.Announced
            or EventOutcome.Muted or EventOutcome.VoiceOff
            or EventOutcome.Earlier);
        var connected = _app.State == ConnectionState.Connected;
        var busy = _app.IsSpeaking;

        // With no such entry, a dash placeholder is shown and Repeat is disabled.
        if (last == null)
        {
            BubbleLabel.Text = Upper(t.Last);
            BubbleWhen.Text = Upper(t.Today);
            LastAmount.Text = "$ —";
            LastAmount.Foreground = Res("MutedOnInkBrush");
            LastPhrase.Text = t.NoPay;
            RepeatButton.IsEnabled = false;
        }
        else
        {
            var when = last.Announcement.ConfirmedAt.ToLocalTime();
            // A payment from today shows the "today" word; an older one shows day and month, so 5
            // March becomes "05/03".
            var day = when.Date == DateTime.Today ? t.Today : when.ToString("dd/MM", EsAr);
            // When neither connected nor speaking, the label switches to Offline and the amount is
            // dimmed, but the last amount is still shown.
            BubbleLabel.Text = Upper(connected || busy ? t.Last : t.Offline);
            BubbleWhen.Text = $"{Upper(day)} {when:HH:mm}";
            LastAmount.Text = FormatAmount(last.Announcement.Amount);
            LastAmount.Foreground = Res(connected || busy ? "PaperBrush" : "MutedOnInkBrush");
            // A null phrase becomes empty text, which the next line then collapses.
            LastPhrase.Text = last.Phrase == null ? string.Empty : $"“{last.Phrase}”";
            // Only an announced payment can be repeated; muted, voice-off and earlier entries
            // leave Repeat disabled.
            RepeatButton.IsEnabled = last.Outcome == EventOutcome.Announced;
        }

        LastPhrase.Visibility = string.IsNullOrEmpty(LastPhrase.Text) ? Visibility.Collapsed : Visibility.Visible;

        // Passes the connection state as the live flag; together with busy it decides the
        // waveform, the sticker and the animations.
        SetSpeaking(busy, connected);
        MuteToggle.IsChecked = _app.Muted;
        MuteText.Text = _app.Muted ? t.Muted : t.Mute;
        MuteIcon.Text = _app.Muted ? "\uE74F" : "\uE767";
    }

    private void RefreshHistory()
    {
        var t = T;
        List<HandledEvent> all;
        lock (App.Recent) all = App.Recent.ToList();
        // Keeps only today's events and cuts out the current page of PageSize rows.
        var today = TodayList.ForDay(all, DateTime.Today);
        var (shown, page, pages, first) = TodayList.Page(today, _historyPage, TodayList.PageSize);
        // Stores the page number that came back, so the Newer and Older clicks step from the page
        // that is actually shown.
        _historyPage = page;
        var rows = shown.Select(e => ToRow(e, t)).ToList();

        HistoryList.ItemsSource = rows;
        HistoryList.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        HistoryEmpty.Visibility = rows.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        // The total adds up the amounts of every event in today's list, whatever their outcome.
        // For example, 1500 and 250.50 show as "$ 1.750,50".
        HistoryCount.Text = today.Count == 0
            ? Upper(t.Count(0))
            : $"{Upper(t.Count(today.Count))} · {FormatAmount(today.Sum(e => e.Announcement.Amount))}";
        HistoryPager.Visibility = pages > 1 ? Visibility.Visible : Visibility.Collapsed;
        // Shows the position of this page within today's list. For example, first 11 with 10 rows
        // out of 23 gives 11 to 20 of 23.
        HistoryPageText.Text = Upper(t.PageRange(first, first + rows.Count - 1, today.Count));
        // Newer means a lower page number; both buttons are disabled at the ends, so they never
        // ask for a page before 1 or after the last one.
        HistoryNewer.IsEnabled = page > 1;
        HistoryOlder.IsEnabled = page < pages;
    }

    private void HistoryNewer_Click(object sender, RoutedEventArgs e) => ShowHistoryPage(_historyPage - 1);

    private void HistoryOlder_Click(object sender, RoutedEventArgs e) => ShowHistoryPage(_historyPage + 1);

    /// <summary>
    /// Sets the page, rebuilds the list and scrolls back to the first row, so a new page never
    /// opens partway down.
    /// </summary>
    private void ShowHistoryPage(int page)
    {
        _historyPage = page;
        RefreshHistory();
        if (HistoryList.Items.Count > 0)
            HistoryList.ScrollIntoView(HistoryList.Items[0]);
    }

    /// <summary>
    /// Maps an outcome to a row's colours, mark, label and explanation. Announced rows have no
    /// explanation, and any outcome not listed is shown as stale, with the amount dimmed too.
    /// </summary>
    private HistoryRow ToRow(HandledEvent e, UiStrings t)
    {
        var time = e.Announcement.ConfirmedAt.ToLocalTime().ToString("HH:mm", EsAr);
        var amount = FormatAmount(e.Announcement.Amount);
        return e.Outcome switch
        {
            EventOutcome.Announced =>
                new HistoryRow(time, amount, Res("Ink950Brush"), "✓", Upper(t.Announced), Res("OkBrush"), null),
            EventOutcome.Muted =>
                new HistoryRow(time, amount, Res("Ink950Brush"), "×", Upper(t.MutedOut), Res("WarnBrush"), t.MutedWhy),
            EventOutcome.VoiceOff =>
                new HistoryRow(time, amount, Res("Ink950Brush"), "·", Upper(t.VoiceOff), Res("Ink700Brush"), t.VoiceOffWhy),
            EventOutcome.Earlier =>
                new HistoryRow(time, amount, Res("Ink950Brush"), "·", Upper(t.Earlier), Res("Ink700Brush"), t.EarlierWhy),
            _ =>
                new HistoryRow(time, amount, Res("MutedBrush"), "·", Upper(t.Stale), Res("MutedBrush"), t.StaleWhy),
        };
    }

    /// <summary>
    /// Always uses es-AR casing rules, whatever the UI language.
    /// </summary>
    private static string Upper(string text) => text.ToUpper(EsAr);

    private void RefreshSettings()
    {
        var t = T;
        var language = AnnounceLanguage;
        var premiumVoice = _app.PremiumVoice;
        // A premium entry is offered only when the language has one and that voice is ready or
        // still downloading.
        var hasPremium = App.HasPremium(language)
            && premiumVoice.State is PremiumVoiceState.Ready or PremiumVoiceState.Downloading;
        // The stored preference for the premium voice only counts while a premium entry is
        // available.
        var usePremium = hasPremium && _app.Store.State.UsePremiumVoice;
        // The exact string is kept in _premiumItem so Voice_Changed can tell it apart from system
        // voice names; "Fina" is used when the premium voice has no name.
        _premiumItem = hasPremium ? string.Format(t.PremiumItem, premiumVoice.Voice ?? "Fina") : null;

        // Clearing, adding and selecting all raise SelectionChanged, so _loading stays set until
        // the list is rebuilt; otherwise Voice_Changed would write a voice back.
        _loading = true;
        VoiceBox.Items.Clear();
        if (_premiumItem != null) VoiceBox.Items.Add(_premiumItem);
        foreach (var voice in _app.Voice.InstalledVoices(language))
            VoiceBox.Items.Add(voice);
        var speaks = _app.Voice.Speaks(language);
        // Selects the premium entry if it is in use, else the current system voice if it speaks
        // the language, else nothing.
        VoiceBox.SelectedItem = usePremium ? _premiumItem
            : speaks ? _app.Voice.CurrentVoiceName
            : null;
        // Computed before the placeholder is added, so a list that holds only the placeholder
        // stays disabled.
        VoiceBox.IsEnabled = VoiceBox.Items.Count > 0;
        if (VoiceBox.Items.Count == 0)
        {
            // The placeholder is a ComboBoxItem, not a string, so Voice_Changed ignores it.
            VoiceBox.Items.Add(new System.Windows.Controls.ComboBoxItem
            { Content = t.NoVoiceList, IsEnabled = false });
            VoiceBox.SelectedIndex = 0;
        }
        _loading = false;
        // The warning shows only when neither a system voice nor the premium voice can speak.
        VoiceWarningPanel.Visibility = speaks || usePremium ? Visibility.Collapsed : Visibility.Visible;
        VoiceWarning.Text = $"{t.NoVoiceTitle}. {t.NoVoiceText} {t.NoVoiceRestart}";
        OpenSpeechButton.Content = t.OpenSpeechSettings;
        // Nothing plays while the voice is missing, so this line is what tells
        // someone why a test did nothing.
        var current = speaks ? _app.Voice.CurrentVoiceName : "—";
        // Stays null unless the premium voice is in use; a null note collapses the line.
        string? note = null;
        if (usePremium)
            note = premiumVoice.State == PremiumVoiceState.Downloading
                ? string.Format(t.PremiumDownloading, premiumVoice.Percent)
                : string.Format(t.PremiumReady, current);
        PremiumNote.Text = note ?? "";
        PremiumNote.Foreground = Res("MutedBrush");
        PremiumNote.Visibility = note == null ? Visibility.Collapsed : Visibility.Visible;
        // Shows a dash when there is no account.
        SettingsAccount.Text = $"{t.AccountLabel}: {_app.Account ?? "—"}";
    }

    /// <summary>
    /// Set by RefreshSettings; null when no premium entry is listed.
    /// </summary>
    private string? _premiumItem;

    /// <summary>
    /// Whole amounts print without decimals and others with two, using es-AR separators. For
    /// example, 1500 becomes "$ 1.500" and 1500.5 becomes "$ 1.500,50".
    /// </summary>
    public static string FormatAmount(decimal amount) =>
        "$ " + amount.ToString(decimal.Truncate(amount) == amount ? "#,0" : "#,0.00", EsAr);

    private void BuildWaveAnimation()
    {
        // Bars start 90 ms apart. The index wraps modulo 5, so a sixth bar would reuse the first
        // delay.
        int[] delays = [0, 90, 180, 270, 360];
        // Both groups share one storyboard, so the panel wave and the banner wave always move
        // together.
        foreach (var group in new[] { Waveform, BannerWave })
        {
            var bars = group.Children.OfType<Rectangle>().ToList();
            for (var i = 0; i < bars.Count; i++)
                _wave.Children.Add(Bounce(bars[i], delays[i % delays.Length], 0.35, 1, 1000));
        }

        // The idle pulse uses a shuffled delay order, a higher low point of 0.4 and a slower 1600
        // ms cycle, on the banner bars only.
        int[] listenDelays = [0, 250, 500, 150, 400];
        var listenBars = BannerWave.Children.OfType<Rectangle>().ToList();
        for (var i = 0; i < listenBars.Count; i++)
            _listen.Children.Add(Bounce(listenBars[i], listenDelays[i % listenDelays.Length], 0.4, 1, 1600));
    }

    /// <summary>
    /// One cycle goes from low, up to high at the halfway mark (integer division, so 1000 gives
    /// 500), and back down to low, with sine easing. The storyboard's RepeatBehavior loops it. The
    /// property path needs each bar's RenderTransform to be a ScaleTransform.
    /// </summary>
    private static DoubleAnimationUsingKeyFrames Bounce(Rectangle bar, int delayMs, double low, double high, int cycleMs)
    {
        var animation = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.FromMilliseconds(delayMs) };
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(low, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(high,
            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(cycleMs / 2)), new SineEase()));
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(low,
            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(cycleMs)), new SineEase()));
        Storyboard.SetTarget(animation, bar);
        Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.ScaleY"));
        return animation;
    }

    private void SetSpeaking(bool speaking, bool live)
    {
        // The waveform is full while speaking, faint while connected and idle, and hidden while
        // offline.
        Waveform.Opacity = speaking ? 1 : live ? 0.35 : 0;
        // The sticker shows only while speaking and connected. Work is done only when visibility
        // changes, so the pop-in plays once each time the sticker appears.
        var showSticker = speaking && live;
        if (showSticker != (Sticker.Visibility == Visibility.Visible))
        {
            Sticker.Visibility = showSticker ? Visibility.Visible : Visibility.Collapsed;
            // Skipped when Windows client-area animations are off; the sticker then simply
            // appears.
            if (showSticker && SystemParameters.ClientAreaAnimation)
            {
                var ease = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 };
                // One animation object drives both axes, so the sticker grows evenly from 0.6 to 1
                // over 450 ms, with a small overshoot from BackEase.
                var pop = new DoubleAnimation(0.6, 1, TimeSpan.FromMilliseconds(450)) { EasingFunction = ease };
                _stickerScale.BeginAnimation(ScaleTransform.ScaleXProperty, pop);
                _stickerScale.BeginAnimation(ScaleTransform.ScaleYProperty, pop);
                Sticker.BeginAnimation(OpacityProperty,
                    new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
            }
        }

        // The wave runs only while speaking and while client-area animations are allowed.
        var wave = speaking && SystemParameters.ClientAreaAnimation;
        if (wave != _waving)
        {
            _waving = wave;
            // Stops the idle pulse before the wave starts, so the banner bars are never driven by
            // both storyboards.
            if (wave && _listening)
            {
                _listen.Stop(this);
                _listening = false;
            }

            // Begun as controllable, which Stop(this) requires in order to stop it later.
            if (wave) _wave.Begin(this, true);
            else _wave.Stop(this);
        }
        // Once the wave stops, the idle pulse may resume if the banner wave is still visible.
        UpdateListenPulse();
    }

    private void UpdateListenPulse()
    {
        // Pulses only when the wave is stopped, the banner wave is shown and animations are
        // allowed.
        var listen = !_waving
            && BannerWave.Visibility == Visibility.Visible
            && SystemParameters.ClientAreaAnimation;
        // Returns early when nothing changed, so repeated refreshes don't restart the pulse.
        if (listen == _listening) return;
        _listening = listen;
        if (listen) _listen.Begin(this, true);
        else _listen.Stop(this);
    }

    private void UpdateVolumeText(int volume)
    {
        // Both the home label and the settings label show the same whole-number volume.
        VolumeText.Text = $"{volume} %";
        SettingsVolumeLabel.Text = $"{T.Volume} · {volume} %";
    }


    /// <summary>Opens Settings and starts an update check right away.
    /// </summary>
    public void CheckForUpdatesInSettings()
    {
        ShowSettings(true);
        // The task is not awaited; RunUpdateCheckAsync's own button check stops a second check
        // from overlapping.
        _ = RunUpdateCheckAsync();
    }

    private async Task RunUpdateCheckAsync()
    {
        // The disabled button doubles as an in-progress flag: a call made while a check is running
        // returns at once.
        if (!UpdateButton.IsEnabled) return;
        UpdateButton.IsEnabled = false;
        UpdateStatus.Visibility = Visibility.Visible;
        try
        {
            // Status text is posted through the Dispatcher, so the callback can be invoked from
            // any thread.
            await _app.CheckForUpdatesAsync(text =>
                Dispatcher.BeginInvoke(() => UpdateStatus.Text = text));
        }
        finally
        {
            // Re-enabled in finally, so a failed check doesn't leave the button disabled for good.
            UpdateButton.IsEnabled = true;
        }
    }

    private void Update_Click(object sender, RoutedEventArgs e) => _ = RunUpdateCheckAsync();

    private void ShowSettings(bool show)
    {
        // Settings and home take turns in the same space; exactly one of them is visible.
        SettingsView.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        HomeView.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        if (show)
        {
            // Settings always opens on the first category, not on whichever
            // one someone happened to leave it on.
            TabNotices.IsChecked = true;
            // Rebuilt on every open so the voice list and premium note match the current state.
            RefreshSettings();
            // Focus moves to the control that undoes the switch, so keyboard users can step
            // straight back.
            BackButton.Focus();
        }
        else
        {
            SettingsButton.Focus();
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Escape only leaves Settings and is marked handled; on the home view it does nothing.
        if (e.Key == Key.Escape && SettingsView.Visibility == Visibility.Visible)
        {
            ShowSettings(false);
            e.Handled = true;
            return;
        }

        // Enter repeats the last announcement from the home view, except when a button has focus,
        // since Enter then belongs to that button.
        if (e.Key == Key.Enter && HomeView.Visibility == Visibility.Visible
            && Keyboard.FocusedElement is not System.Windows.Controls.Primitives.ButtonBase
            && RepeatButton.IsEnabled)
        {
            _app.Repeat();
            e.Handled = true;
        }
    }

    private void BannerAction_Click(object sender, RoutedEventArgs e)
    {
        // A null banner or any other action does nothing.
        switch (_banner?.Action)
        {
            case ZalsaRia.Desktop.BannerAction.RetryNow: _app.RetryNow(); break;
            case ZalsaRia.Desktop.BannerAction.OpenSpeechSettings: App.OpenSpeechSettings(); break;
            case ZalsaRia.Desktop.BannerAction.Unmute: _app.SetMuted(false); break;
            case ZalsaRia.Desktop.BannerAction.OpenPanel: _app.OpenPanel(); break;
        }
    }

    private void PlanAction_Click(object sender, RoutedEventArgs e) => _app.OpenPanel();

    private void Settings_Click(object sender, RoutedEventArgs e) => ShowSettings(true);

    private void Back_Click(object sender, RoutedEventArgs e) => ShowSettings(false);

    private void Repeat_Click(object sender, RoutedEventArgs e) => _app.Repeat();

    private void Test_Click(object sender, RoutedEventArgs e) => _app.TestSpeaker();

    private void OpenSpeech_Click(object sender, RoutedEventArgs e) => App.OpenSpeechSettings();

    private void SoundedWrong_Click(object sender, RoutedEventArgs e) => _app.ReportVoiceProblem();

    private void Mute_Click(object sender, RoutedEventArgs e) =>
        _app.SetMuted(MuteToggle.IsChecked == true);

    /// <summary>
    /// Both sliders share this handler. The value is rounded to a whole number (42.6 gives 43) and
    /// copied to both sliders under _loading, so the copy doesn't call this handler again.
    /// </summary>
    private void Volume_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading) return;
        // Math.Round rounds halves to even by default, so 42.5 gives 42.
        var value = (int)Math.Round(e.NewValue);
        _loading = true;
        VolumeSlider.Value = value;
        SettingsVolumeSlider.Value = value;
        _loading = false;
        UpdateVolumeText(value);
        _app.SetVolume(value);
    }

    /// <summary>
    /// Only Checked is handled; any radio button other than Zh or Ko means Spanish.
    /// </summary>
    private void Language_Checked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        _app.SetLanguage(sender == LangZh ? AnnouncementLanguage.Zh
            : sender == LangKo ? AnnouncementLanguage.Ko
            : AnnouncementLanguage.Es);
    }

    private void Rate_Checked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // Any radio button other than Slow or Fast means the normal rate.
        _app.SetRate(sender == RateSlow ? SpeakingRates.Slow : sender == RateFast ? SpeakingRates.Fast : SpeakingRates.Normal);
    }

    private void Voice_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // A null selection and the placeholder ComboBoxItem both fail the string test and are
        // ignored.
        if (_loading || VoiceBox.SelectedItem is not string voice) return;
        // The premium entry turns the premium voice on; any other string is taken as a system
        // voice name.
        if (voice == _premiumItem) _app.SetPremiumVoice(true);
        else _app.SetVoice(voice);
    }

    /// <summary>
    /// Written straight to the startup registration, not to the store.
    /// </summary>
    private void Startup_Click(object sender, RoutedEventArgs e) =>
        StartupRegistration.Set(StartupBox.IsChecked == true);

    private void LoadNotices()
    {
        var n = _app.Notices;
        VoiceTransferBox.IsChecked = n.VoiceTransfer;
        ScreenTransferBox.IsChecked = n.ScreenTransfer;
        VoiceQrBox.IsChecked = n.VoiceQr;
        ScreenQrBox.IsChecked = n.ScreenQr;
        VoiceLinkBox.IsChecked = n.VoicePaymentLink;
        ScreenLinkBox.IsChecked = n.ScreenPaymentLink;
    }

    private void Notice_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading || sender is not System.Windows.Controls.CheckBox box) return;
        var enabled = box.IsChecked == true;
        // The checkbox determines the channel key: QR boxes give "qr", link boxes give
        // "payment_link", and any other box gives "transfer".
        var channel = box == VoiceQrBox || box == ScreenQrBox
            ? "qr"
            : box == VoiceLinkBox || box == ScreenLinkBox ? "payment_link" : "transfer";
        // Voice-column boxes pass only the voice flag and screen-column boxes pass only the screen
        // flag, so each call changes one setting.
        if (box == VoiceTransferBox || box == VoiceQrBox || box == VoiceLinkBox)
            _app.SetNotice(channel, voice: enabled);
        else _app.SetNotice(channel, screen: enabled);
    }

    private void Tab_Checked(object sender, RoutedEventArgs e)
    {
        // Checked can be raised while the XAML is still loading, before these panels are assigned,
        // so the handler waits until all three exist.
        if (NoticesPanel == null || VoicePanel == null || GeneralPanel == null) return;
        NoticesPanel.Visibility = sender == TabNotices ? Visibility.Visible : Visibility.Collapsed;
        VoicePanel.Visibility = sender == TabVoice ? Visibility.Visible : Visibility.Collapsed;
        GeneralPanel.Visibility = sender == TabGeneral ? Visibility.Visible : Visibility.Collapsed;
        // Each tab opens scrolled to the top.
        SettingsScroll?.ScrollToTop();
    }

    private void ToastTest_Click(object sender, RoutedEventArgs e) =>
        _app.TestPaymentToast();

    private void Closing_Changed(object sender, RoutedEventArgs e) => SaveClosing();

    private void ClosingTime_Changed(object sender,
        System.Windows.Controls.SelectionChangedEventArgs e) => SaveClosing();

    /// <summary>
    /// The toggle and the time list save together. The time list's enabled state follows the
    /// toggle, and the selected text is parsed back into a time (null if it is not a string).
    /// </summary>
    private void SaveClosing()
    {
        if (_loading) return;
        var enabled = ClosingBox.IsChecked == true;
        ClosingTimeBox.IsEnabled = enabled;
        _app.SetClosing(enabled, ClosingSchedule.Parse(ClosingTimeBox.SelectedItem as string));
    }

    private void ClosingTest_Click(object sender, RoutedEventArgs e) => _app.TestClosing();

    private void Connection_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading || sender is not System.Windows.Controls.CheckBox box) return;
        var enabled = box.IsChecked == true;
        // The two Lost boxes mean Lost; any other box means Restored.
        var kind = box == VoiceLostBox || box == ScreenLostBox
            ? ConnectionNoticeKind.Lost
            : ConnectionNoticeKind.Restored;
        // Voice-column boxes pass only the voice flag and the others pass only the screen flag.
        if (box == VoiceLostBox || box == VoiceRestoredBox) _app.SetConnectionNotice(kind, voice: enabled);
        else _app.SetConnectionNotice(kind, screen: enabled);
    }

    /// <summary>
    /// Shell execution opens the log with the program associated with its file type; the returned
    /// process is disposed at once because nothing waits on it.
    /// </summary>
    private void OpenLog_Click(object sender, RoutedEventArgs e)
    {
        // The log only exists once something has been logged; opening a path
        // that isn't there gives no feedback at all.
        if (File.Exists(LocalStore.LogPath))
            Process.Start(new ProcessStartInfo(LocalStore.LogPath) { UseShellExecute = true })?.Dispose();
    }
}
