using ZalsaRia.Speech;

namespace ZalsaRia.ClientCore;

/// <summary>When connection notices are given.</summary>
public sealed record ConnectionNoticeOptions
{
    public bool Enabled { get; init; } = true;
    public TimeSpan LostAfter { get; init; } = TimeSpan.FromMinutes(2);
    public TimeSpan RestoredAfter { get; init; } = TimeSpan.FromSeconds(30);
    public TimeSpan MinTimeBetweenLost { get; init; } = TimeSpan.FromMinutes(30);
}

/// <summary>
/// Turns link health observations into at most one Lost notice per outage and one matching Restored
/// notice.
/// </summary>
public sealed class ConnectionWatch
{
    private Func<ConnectionNoticeOptions> _options;
    private readonly TimeProvider _time;
    private DateTimeOffset? _downSince;
    private DateTimeOffset? _upSince;
    private DateTimeOffset? _lastLostAt;
    /// <summary>
    /// Update runs on state changes and Tick on a timer, so both take this lock.
    /// </summary>
    private readonly object _lock;
    public ConnectionWatch(Func<ConnectionNoticeOptions> options, TimeProvider? time = null)
    {
        _options = options;
        _time = time ?? TimeProvider.System;
        _lock = new object();
    }

    /// <summary>
    /// The options are captured once here, so they stay fixed for this watch's lifetime.
    /// </summary>
    public ConnectionWatch(ConnectionNoticeOptions options, TimeProvider? time = null)
        : this(() => options, time)
    {
    }

    /// <summary>Whether a "connection lost" notice has been given and not yet followed by
    /// "connection restored". Without this, the sink re-attaches to an impaired client on every
    /// sign-in blip and announces "connection restored" without a matching "connection lost".</summary>
    public bool LostAnnounced { get; private set; }

    /// <summary>Whether the given state counts as cut off: never reconnected / lost for good vs.
    /// not applicable (no subscription). SignalR's automatic reconnect counts as cut off.</summary>
    public static LinkHealth Of(ConnectionState state) => state switch
    {
        ConnectionState.Connected => LinkHealth.Up,
        ConnectionState.SubscriptionRequired => LinkHealth.NotApplicable,
        _ => LinkHealth.Down,
    };

    /// <summary>Records a state observation — cheap, no announcements, called on every state change.</summary>
    public void Update(LinkHealth health)
    {
        lock (_lock)
        {
            var now = _time.GetUtcNow();
            switch (health)
            {
                case LinkHealth.Up:
                    _downSince = null;
                    // Keeps the first Up time, so repeated Up reports do not restart the
                    // RestoredAfter delay.
                    _upSince ??= now;
                    break;
                case LinkHealth.Down:
                    _upSince = null;
                    _downSince ??= now;
                    break;
                default:
                    // Clears the flag too, so no Restored follows a Lost from before.
                    _downSince = _upSince = null;
                    LostAnnounced = false;
                    break;
            }
        }
    }

    /// <summary>Evaluates the records against the options — no state changes besides the
    /// announcement flags. Driven by a timer, so announce transitions happen even without events.</summary>
    public ConnectionNoticeKind? Tick()
    {
        lock (_lock)
        {
            var o = _options();
            var now = _time.GetUtcNow();
            if (!o.Enabled)
            {
                // Without this reset, re-enabling would announce Restored with no matching Lost.
                LostAnnounced = false;
                return null;
            }

            // With the defaults, a link down at 10:00 gives Lost at 10:02. A second outage at
            // 10:10 stays silent until 10:32. A suppressed Lost leaves the flag false, so no
            // Restored follows it either.
            if (_downSince is { } down && !LostAnnounced && now - down >= o.LostAfter
                && (_lastLostAt is not { } last || now - last >= o.MinTimeBetweenLost))
            {
                LostAnnounced = true;
                _lastLostAt = now;
                return ConnectionNoticeKind.Lost;
            }

            // Restored needs an announced Lost and 30 seconds of continuous Up by default.
            if (_upSince is { } up && LostAnnounced && now - up >= o.RestoredAfter)
            {
                LostAnnounced = false;
                return ConnectionNoticeKind.Restored;
            }

            return null;
        }
    }
}

/// <summary>Per-workstation switches for connection notices.</summary>
public sealed class ConnectionNoticePreferences
{
    public bool LostVoice { get; set; } = true;
    public bool LostScreen { get; set; } = true;
    public bool RestoredVoice { get; set; } = true;
    public bool RestoredScreen { get; set; } = true;

    public bool Voice(ConnectionNoticeKind kind)
        => kind == ConnectionNoticeKind.Lost ? LostVoice : RestoredVoice;

    public bool Screen(ConnectionNoticeKind kind)
        => kind == ConnectionNoticeKind.Lost ? LostScreen : RestoredScreen;

    /// <summary>Whether any channel is on at all — when nothing is on, connection surveillance
    /// stays off entirely (no pings).</summary>
    public bool Any => LostVoice || LostScreen || RestoredVoice || RestoredScreen;

    /// <summary>Sets the switches of one kind; only passed values change.</summary>
    public void Set(ConnectionNoticeKind kind, bool? voice = null, bool? screen = null)
    {
        if (kind == ConnectionNoticeKind.Lost)
        {
            LostVoice = voice ?? LostVoice;
            LostScreen = screen ?? LostScreen;
        }
        else
        {
            RestoredVoice = voice ?? RestoredVoice;
            RestoredScreen = screen ?? RestoredScreen;
        }
    }
}
