/*
 * Exercises client-side rules against fixed inputs: the Argentina calendar day, channel mapping,
 * connection-loss notices, the closing schedule, today's event list, the plan view and notice
 * preferences. Time-dependent checks run on ManualTime, so each result follows only from explicit
 * Advance calls and Tick calls.
 */
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Contracts.Providers;
using ZalsaRia.Speech;

namespace ZalsaRia.Tests;

public class ContractTests
{
    [Fact]
    public void Argentina_day_is_the_UTC_minus_3_calendar_day()
    {
        // 02:30 UTC on the 10th is 23:30 on the 9th at UTC−3. The day is therefore the 9th and
        // runs from 03:00 UTC to 03:00 UTC on the next day.
        var (day, from, to) = TodaySummary.ArgentinaDay(new DateTimeOffset(2026, 12, 10, 2, 30, 0, TimeSpan.Zero));
        Assert.Equal(new DateOnly(2026, 12, 9), day);
        Assert.Equal(new DateTimeOffset(2026, 12, 9, 3, 0, 0, TimeSpan.Zero), from);
        Assert.Equal(new DateTimeOffset(2026, 12, 10, 3, 0, 0, TimeSpan.Zero), to);
        // Exactly 03:00 UTC already belongs to the 10th, so a day's start bound is inclusive.
        Assert.Equal(new DateOnly(2026, 12, 10), TodaySummary.ArgentinaDay(new DateTimeOffset(2026, 12, 10, 3, 0, 0, TimeSpan.Zero)).Day);
    }

    [Fact]
    public void Transaction_kinds_map_to_channels()
    {
        Assert.Equal(PaymentChannels.Qr, TransactionKind.QrPayment.ToChannel());
        Assert.Equal(PaymentChannels.PaymentLink, TransactionKind.PaymentLinkPayment.ToChannel());
        Assert.Equal(PaymentChannels.Transfer, TransactionKind.WalletTransfer.ToChannel());
        // An unknown transaction kind falls back to the Transfer channel.
        Assert.Equal(PaymentChannels.Transfer, TransactionKind.Unknown.ToChannel());
    }
}

public class ConnectionWatchTests
{
    /// <summary>
    /// A loss is reported after 2 minutes down, recovery after 30 seconds up, and a second loss no
    /// sooner than 30 minutes later.
    /// </summary>
    private static readonly ConnectionNoticeOptions Options = new()
    {
        LostAfter = TimeSpan.FromMinutes(2), RestoredAfter = TimeSpan.FromSeconds(30), MinTimeBetweenLost = TimeSpan.FromMinutes(30),
    };

    [Fact]
    public void Lost_after_its_delay_then_restored()
    {
        var time = new ManualTime();
        var watch = new ConnectionWatch(Options, time);
        watch.Update(ConnectionWatch.Of(ConnectionState.Reconnecting));
        // At 119 seconds of Reconnecting nothing is reported. At 120 seconds Lost fires once, and
        // the following Tick stays null.
        time.Advance(TimeSpan.FromSeconds(119));
        Assert.Null(watch.Tick());
        time.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(ConnectionNoticeKind.Lost, watch.Tick());
        Assert.Null(watch.Tick());

        watch.Update(ConnectionWatch.Of(ConnectionState.Connected));
        // Restored needs the full 30 seconds connected, and it clears LostAnnounced.
        time.Advance(TimeSpan.FromSeconds(29));
        Assert.Null(watch.Tick());
        time.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(ConnectionNoticeKind.Restored, watch.Tick());
        Assert.False(watch.LostAnnounced);
    }

    [Fact]
    public void At_most_one_lost_per_interval_and_no_restored_without_lost()
    {
        var time = new ManualTime();
        var watch = new ConnectionWatch(Options, time);
        // Five minutes of Up without any earlier loss produce no Restored notice.
        watch.Update(LinkHealth.Up);
        time.Advance(TimeSpan.FromMinutes(5));
        Assert.Null(watch.Tick());

        watch.Update(LinkHealth.Down);
        time.Advance(TimeSpan.FromMinutes(2));
        Assert.Equal(ConnectionNoticeKind.Lost, watch.Tick());
        watch.Update(LinkHealth.Up);
        time.Advance(TimeSpan.FromMinutes(1));
        Assert.Equal(ConnectionNoticeKind.Restored, watch.Tick());
        // The second outage lasts past LostAfter but falls within MinTimeBetweenLost of the first
        // Lost, so it stays silent. After 20 more minutes it is reported.
        watch.Update(LinkHealth.Down);
        time.Advance(TimeSpan.FromMinutes(10));
        Assert.Null(watch.Tick());          // 13 minutes after the last one
        time.Advance(TimeSpan.FromMinutes(20));
        Assert.Equal(ConnectionNoticeKind.Lost, watch.Tick());
    }

    [Fact]
    public void Disabled_or_not_applicable_gives_no_notice()
    {
        var time = new ManualTime();
        var enabled = false;
        // Options come from a delegate read on each Tick. Turning Enabled on lets the overdue Lost
        // fire with no extra time passing.
        var watch = new ConnectionWatch(() => Options with { Enabled = enabled }, time);
        watch.Update(LinkHealth.Down);
        time.Advance(TimeSpan.FromMinutes(3));
        Assert.Null(watch.Tick());
        enabled = true;
        Assert.Equal(ConnectionNoticeKind.Lost, watch.Tick());

        Assert.Equal(LinkHealth.NotApplicable, ConnectionWatch.Of(ConnectionState.SubscriptionRequired));
        // NotApplicable clears LostAnnounced and yields no notice, even after an hour.
        watch.Update(LinkHealth.NotApplicable);
        time.Advance(TimeSpan.FromHours(1));
        Assert.False(watch.LostAnnounced);
        Assert.Null(watch.Tick());
    }

    [Fact]
    public void Connection_notice_preferences_set_each_kind_apart()
    {
        // Both kinds start with voice and screen on; each Set changes only the named flag. Any
        // turns false once all four flags are off.
        var prefs = new ConnectionNoticePreferences();
        prefs.Set(ConnectionNoticeKind.Lost, voice: false);
        prefs.Set(ConnectionNoticeKind.Restored, screen: false);
        Assert.False(prefs.Voice(ConnectionNoticeKind.Lost));
        Assert.True(prefs.Screen(ConnectionNoticeKind.Lost));
        Assert.True(prefs.Voice(ConnectionNoticeKind.Restored));
        Assert.False(prefs.Screen(ConnectionNoticeKind.Restored));
        prefs.Set(ConnectionNoticeKind.Lost, screen: false);
        prefs.Set(ConnectionNoticeKind.Restored, voice: false);
        Assert.False(prefs.Any);
    }
}

public class ScheduleAndListTests
{
    private static readonly TimeOnly NinePm = new(21, 0);

    [Fact]
    public void Closing_is_due_once_a_day_within_its_window()
    {
        var day = new DateTime(2026, 12, 10);
        // The closing is due from 21:00 inclusive until before 22:00. A last-spoken date of
        // yesterday does not block it, but today's date does, and a disabled schedule never fires.
        Assert.False(ClosingSchedule.IsDue(true, NinePm, day.AddHours(20.99), null));
        Assert.True(ClosingSchedule.IsDue(true, NinePm, day.AddHours(21), null));
        Assert.True(ClosingSchedule.IsDue(true, NinePm, day.AddHours(21.9), DateOnly.FromDateTime(day.AddDays(-1))));
        Assert.False(ClosingSchedule.IsDue(true, NinePm, day.AddHours(22), null));
        Assert.False(ClosingSchedule.IsDue(true, NinePm, day.AddHours(21.5), DateOnly.FromDateTime(day)));
        Assert.False(ClosingSchedule.IsDue(false, NinePm, day.AddHours(21.5), null));

        // Parse falls back to DefaultTime for an out-of-range time or null, and Format zero-pads.
        // Choices are 24 half-hour slots from 12:00 to 23:30.
        Assert.Equal(new TimeOnly(18, 30), ClosingSchedule.Parse("18:30"));
        Assert.Equal(ClosingSchedule.DefaultTime, ClosingSchedule.Parse("25:00"));
        Assert.Equal(ClosingSchedule.DefaultTime, ClosingSchedule.Parse(null));
        Assert.Equal("07:05", ClosingSchedule.Format(new TimeOnly(7, 5)));
        Assert.Equal(24, ClosingSchedule.Choices.Count);
        Assert.Equal(new TimeOnly(12, 0), ClosingSchedule.Choices[0]);
        Assert.Equal(new TimeOnly(23, 30), ClosingSchedule.Choices[^1]);
    }

    /// <summary>
    /// Builds an announcement whose amount is seq × 100 in ARS, with an empty account id.
    /// Confirmation and receipt share the same time.
    /// </summary>
    private static TransferAnnouncement Ann(long seq, DateTimeOffset at, Guid? id = null)
        => new(id ?? Guid.NewGuid(), Guid.Empty, seq, seq * 100m, "ARS", at, at);

    [Fact]
    public void Add_puts_newest_first_replaces_its_earlier_twin_and_holds_capacity()
    {
        var now = DateTimeOffset.Now;
        var list = new List<HandledEvent>();
        var twin = Ann(1, now);
        list.Add(new HandledEvent(twin, EventOutcome.Earlier, null, now));
        // A Duplicate outcome sits beside its Earlier twin. An Announced outcome then replaces the
        // Earlier entry with the same id and goes first, leaving [Announced, Duplicate].
        TodayList.Add(list, new HandledEvent(twin, EventOutcome.Duplicate, null, now));
        Assert.Equal(2, list.Count);  // a duplicate does not replace it
        TodayList.Add(list, new HandledEvent(twin, EventOutcome.Announced, "x", now));
        Assert.Equal([EventOutcome.Announced, EventOutcome.Duplicate], list.Select(e => e.Outcome));

        // Capacity + 5 more events with sequences 2 to Capacity + 6 trim the list to Capacity,
        // keeping the newest one at the front.
        for (var i = 0; i < TodayList.Capacity + 5; i++)
            TodayList.Add(list, new HandledEvent(Ann(i + 2, now), EventOutcome.Announced, "x", now));
        Assert.Equal(TodayList.Capacity, list.Count);
        Assert.Equal(TodayList.Capacity + 6, list[0].Announcement.Sequence);
    }

    [Fact]
    public void Merge_adds_only_missed_events_in_time_order()
    {
        var now = new DateTimeOffset(2026, 12, 10, 15, 0, 0, TimeSpan.Zero);
        var live = Ann(2, now.AddMinutes(-10));
        var list = new List<HandledEvent> { new(live, EventOutcome.Announced, "x", now) };
        var missedOld = Ann(1, now.AddMinutes(-30));
        var missedNew = Ann(3, now.AddMinutes(-1));
        var today = new TodaySummary(new DateOnly(2026, 12, 10), 3, 600m, [missedOld, live, missedNew], false);

        // The live event is already present, so only sequences 1 and 3 are added, both marked
        // Earlier and ordered newest first. A second merge adds nothing.
        Assert.Equal(2, TodayList.Merge(list, today, now));
        Assert.Equal([3L, 2L, 1L], list.Select(e => e.Announcement.Sequence));
        Assert.Equal(EventOutcome.Earlier, list[0].Outcome);
        Assert.Equal(0, TodayList.Merge(list, today, now));
    }

    [Fact]
    public void ForDay_skips_duplicates_and_other_days_and_pages_clamp()
    {
        var today = DateTime.Today;
        var at = new DateTimeOffset(today.AddHours(12));
        var list = new List<HandledEvent>
        {
            new(Ann(1, at), EventOutcome.Announced, "x", at),
            new(Ann(2, at), EventOutcome.Duplicate, null, at),
            new(Ann(3, at), EventOutcome.Rejected, null, at),
            new(Ann(4, at.AddDays(-1)), EventOutcome.Announced, "x", at),
            new(Ann(5, at), EventOutcome.ShownSilentlyStale, "x", at),
        };
        // Announced and ShownSilentlyStale entries from today are kept. Duplicate, Rejected and
        // yesterday's entries are dropped.
        Assert.Equal([1L, 5L], TodayList.ForDay(list, today).Select(e => e.Announcement.Sequence));

        var items = Enumerable.Range(1, 25).ToList();
        // With 10 per page, 25 items make 3 pages. Page 9 clamps to page 3, which holds items 21
        // to 25; page 0 clamps to page 1; an empty list still reports page 1 of 1.
        Assert.Equal("21,22,23,24,25 page 3/3 from 21", Flat(TodayList.Page(items, 9)));
        Assert.Equal("1,2,3,4,5,6,7,8,9,10 page 1/3 from 1", Flat(TodayList.Page(items, 0)));
        Assert.Equal(" page 1/1 from 1", Flat(TodayList.Page(new List<int>(), 2)));

        static string Flat((List<int> Items, int Page, int TotalPages, int FirstNumber) p)
            => $"{string.Join(',', p.Items)} page {p.Page}/{p.TotalPages} from {p.FirstNumber}";
    }
}

public class PlanAndNoticeTests
{
    private static readonly DateTime Today = new(2026, 12, 10);

    [Fact]
    public void Plan_is_shown_and_needs_attention_by_kind()
    {
        var expired = new PlanStatus(PlanKind.Expired, null, 0, false);
        // The plan is hidden when there is no status or the connection needs a subscription.
        // Expired and Free need attention, and a subscribed Paid plan does not.
        Assert.False(PlanView.Show(null, ConnectionState.Connected));
        Assert.False(PlanView.Show(expired, ConnectionState.SubscriptionRequired));
        Assert.True(PlanView.Show(expired, ConnectionState.Connected));
        Assert.True(PlanView.NeedsAttention(expired, Today));
        Assert.True(PlanView.NeedsAttention(new PlanStatus(PlanKind.Free, null, 0, false), Today));
        Assert.False(PlanView.NeedsAttention(new PlanStatus(PlanKind.Paid, null, 0, true), Today));

        // A trial ending at noon SoonDays ahead needs attention unless it is subscribed, and a day
        // later it no longer does. DaysLeft clamps a past end to 0.
        var endsSoon = new DateTimeOffset(Today.AddDays(PlanView.SoonDays).AddHours(12));
        Assert.True(PlanView.NeedsAttention(new PlanStatus(PlanKind.Trial, endsSoon, 0, false), Today));
        Assert.False(PlanView.NeedsAttention(new PlanStatus(PlanKind.Trial, endsSoon, 0, true), Today));
        Assert.False(PlanView.NeedsAttention(new PlanStatus(PlanKind.Trial, endsSoon.AddDays(1), 0, false), Today));
        Assert.Equal(0, PlanView.DaysLeft(new DateTimeOffset(Today.AddDays(-3)), Today));
    }

    [Fact]
    public void Notice_preferences_per_channel_and_from_the_legacy_switch()
    {
        var prefs = new NoticePreferences();
        // Defaults: QR has voice on and Transfer has screen off. After Set("someday", voice:
        // false), Transfer's voice reads false, so the unknown channel lands on Transfer's
        // setting.
        Assert.True(prefs.Voice(PaymentChannels.Qr));
        Assert.False(prefs.Screen(PaymentChannels.Transfer));
        prefs.Set(PaymentChannels.Qr, voice: false);
        prefs.Set(PaymentChannels.PaymentLink, screen: true);
        prefs.Set("someday", voice: false);
        Assert.False(prefs.Voice(PaymentChannels.Qr));
        Assert.True(prefs.Screen(PaymentChannels.PaymentLink));
        Assert.False(prefs.Voice(PaymentChannels.Transfer));
        Assert.True(prefs.Voice(PaymentChannels.PaymentLink));

        // The legacy switch set to true turns the screen notice on for all three channels.
        var legacy = NoticePreferences.FromLegacy(true);
        Assert.True(legacy.Screen(PaymentChannels.Transfer) && legacy.Screen(PaymentChannels.Qr) && legacy.Screen(PaymentChannels.PaymentLink));
    }

    [Fact]
    public void Payment_notice_shows_for_heard_outcomes_and_escapes_its_toast()
    {
        // A notice is shown only when enabled and for outcomes that were heard or muted
        // (Announced, VoiceOff); Earlier and Duplicate are skipped. The title's & is escaped as
        // &amp; and the toast plays no sound.
        Assert.True(PaymentNotice.ShouldShow(true, EventOutcome.Announced));
        Assert.True(PaymentNotice.ShouldShow(true, EventOutcome.VoiceOff));
        Assert.False(PaymentNotice.ShouldShow(true, EventOutcome.Earlier));
        Assert.False(PaymentNotice.ShouldShow(true, EventOutcome.Duplicate));
        Assert.False(PaymentNotice.ShouldShow(false, EventOutcome.Announced));
        Assert.Equal("<toast launch=\"open\"><visual><binding template=\"ToastGeneric\"><text>Pago &amp; cobro</text><text>$ 1.500</text></binding></visual><audio silent=\"true\"/></toast>",
            PaymentNotice.ToastXml("Pago & cobro", "$ 1.500"));
    }
}

/// <summary>A clock the test moves by hand; its timers never fire.</summary>
internal sealed class ManualTime : TimeProvider
{
    /// <summary>
    /// Starts at a fixed instant, and Advance is the only thing that moves it.
    /// </summary>
    private DateTimeOffset _now = new(2026, 12, 10, 12, 0, 0, TimeSpan.Zero);
    public override DateTimeOffset GetUtcNow() => _now;
    public void Advance(TimeSpan by) => _now += by;

    /// <summary>
    /// Every timer is inert, so code under test advances only through explicit calls such as Tick.
    /// </summary>
    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period) => new Dormant();

    private sealed class Dormant : ITimer
    {
        public bool Change(TimeSpan dueTime, TimeSpan period) => true;
        public void Dispose() { }
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
