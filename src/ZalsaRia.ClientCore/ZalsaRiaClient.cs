using System.Threading.Channels;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Speech;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;

namespace ZalsaRia.ClientCore;

/// <summary>
/// Connects to the ZalsaRia server and announces confirmed transfers. Five rules keep it lossless and free of
/// repeats: every delivery is deduplicated by <c>EventId</c>; ledger order is applied by <c>Sequence</c>; the
/// <c>LastSequence</c> cursor advances before the announcement is queued, so a reconnect never replays it; events are
/// written to an unbounded channel immediately, never awaited from the SignalR callback; and a sequence gap
/// triggers <c>Resume</c> instead of announcing out of order.
/// </summary>
public sealed class ZalsaRiaClient : IAsyncDisposable
{
    private readonly ZalsaRiaClientOptions _options;
    private readonly IClientStateStore _state;
    private readonly AnnouncementQueue _queue;
    /// <summary>
    /// Unbounded, so the SignalR callback's TryWrite never blocks or fills up. SingleReader holds
    /// because ProcessInboxAsync is the only reader.
    /// </summary>
    private readonly Channel<TransferAnnouncement> _inbox =
        Channel.CreateUnbounded<TransferAnnouncement>(new UnboundedChannelOptions { SingleReader = true });
    private readonly HubConnection _connection;
    private readonly SemaphoreSlim _gate = new(1, 1);          // serializes Resume vs. live handling
    /// <summary>
    /// The set answers membership and the queue keeps insertion order, so the oldest id can be
    /// evicted once RecentEventIdCapacity is passed.
    /// </summary>
    private readonly HashSet<Guid> _seenIds = [];
    private readonly Queue<Guid> _seenOrder = [];
    private readonly CancellationTokenSource _cts = new();
    private const int RecentEventIdCapacity = 512;
    private Task? _processor;
    private Task? _connectLoop;
    private bool _resumed;                                     // true once we have caught up after a (re)connect
    /// <summary>
    /// Last health pushed by the server. It is kept while disconnected so that ResumeAsync reports
    /// the latest health once caught up.
    /// </summary>
    private IngestionHealth _health;
    // Present only while ConnectLoopAsync is awaiting its backoff delay; RetryNowAsync cancels exactly
    // this linked token so "connect now" remains safe while a connection attempt has never been canceled.
    private CancellationTokenSource? _retryWait;

    /// <summary>
    /// Swapped with Interlocked so the body of DisposeAsync runs once.
    /// </summary>
    private int _disposed;
    public ConnectionState State { get; private set; } = ConnectionState.Disconnected;
    /// <summary>Most recent announcement outcome, for the operator UI.</summary>
    public HandledEvent? LastAnnounced { get; private set; }
    /// <summary>What the server says about this connection — account name, device, role — once signed in.</summary>
    public DeviceInfo? Device { get; private set; }
    public event Action<DeviceInfo>? DeviceInfoChanged;
    public event Action<ConnectionState>? StateChanged;
    public event Action? DeviceTokenRejected;        // host wipes its config (e.g. returns to the login window)
    public event Action<HandledEvent>? EventHandled;
    /// <summary>Today's transfers and running total, for the operator UI. Never spoken.</summary>
    public event Action<TodaySummary>? TodayLoaded;
    /// <summary>What the account is on. Never spoken.</summary>
    public PlanStatus? Plan { get; private set; }
    public event Action<PlanStatus?>? PlanLoaded;
    /// <summary>Diagnostics for the operator. Never contains tokens or full account numbers.</summary>
    public event Action<string>? Diagnostic;

    public ZalsaRiaClient(ZalsaRiaClientOptions options, IClientStateStore state, AnnouncementQueue queue)
    {
        _options = options;
        _state = state;
        _queue = queue;
        // The default reconnect policy gives up after a few attempts, so a long outage would leave the app silently
        // disconnected. We always provide our own policy and keep retrying forever.
        _connection = new HubConnectionBuilder()
            .WithUrl(new Uri(options.ServerUrl, EventsHubContract.Path), http =>
            {
                http.AccessTokenProvider = options.AccessTokenProvider;
                if (options.Transports is { } transports)
                {
                    http.Transports = transports;
                }

                options.ConfigureHttp?.Invoke(http);
            })
            .WithAutomaticReconnect(new ForeverBackoffPolicy())
            .Build();

        // Only a writer completed by DisposeAsync makes TryWrite fail. Nothing is awaited on the
        // SignalR callback.
        _connection.On<TransferAnnouncement>(EventsHubContract.TransferConfirmed, a => _inbox.Writer.TryWrite(a));
        _connection.On<AccountStatus>(EventsHubContract.AccountStatusChanged, s =>
        {
            _health = s.Health;
            // The health is shown only on an open hub; otherwise the next Resume applies it after
            // catching up.
            if (_connection.State == HubConnectionState.Connected)
            {
                SetState(MapHealth(s.Health));
            }
            // Fire-and-forget, and off the SignalR callback because the ask goes over the same
            // connection that is delivering this very event.
            _ = Task.Run(RefreshPlanAsync);
        });

        _connection.Reconnecting += _ =>
        {
            // Cleared so a gap seen now is left to the Resume that follows the reconnect.
            _resumed = false;
            SetState(ConnectionState.Reconnecting);
            return Task.CompletedTask;
        };

        // Device info and Resume must both succeed. Today and plan are best effort and log their
        // own failures.
        _connection.Reconnected += async _ =>
        {
            try
            {
                await RefreshDeviceInfoAsync(_cts.Token).ConfigureAwait(false);
                await ResumeAsync(_cts.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!_cts.IsCancellationRequested)
            {
                // Not caught up: closed, so that the connect loop (from Closed) connects and resumes anew.
                Diagnostic?.Invoke($"resume after reconnect failed: {ex.GetType().Name}: {ex.Message}");
                await _connection.StopAsync(CancellationToken.None).ConfigureAwait(false);
                return;
            }
            await LoadTodayAsync(_cts.Token).ConfigureAwait(false);
            await RefreshPlanAsync().ConfigureAwait(false);
        };
        _connection.Closed += _ =>
        {
            _resumed = false;
            // Once the user has chosen to stop (Disconnect), no connection attempt must still be in flight.
            if (!_cts.IsCancellationRequested && State != ConnectionState.AuthorizationRequired)
            {
                // Not reached after a 403, so only RetryNowAsync connects again in that case.
                SetState(ConnectionState.Disconnected);
                // First attempt happens immediately, then backs off forever (1s,2s,5s,10s,30s,30s,...) until connected or stopped.
                _connectLoop = Task.Run(() => ConnectLoopAsync(_cts.Token));
            }
            return Task.CompletedTask;
        };
    }

    public async Task StartAsync(CancellationToken ct = default)
    {
        // ??= keeps a repeated StartAsync from starting a second inbox reader, which SingleReader
        // requires.
        _processor ??= Task.Run(() => ProcessInboxAsync(_cts.Token));

        // One immediate attempt, so a healthy start is a single round trip (start + invoke). Only on failure do we spin
        // up the background loop, which then retries on the backoff schedule until it connects or the client is stopped.
        if (!await TryConnectOnceAsync(ct).ConfigureAwait(false) && State != ConnectionState.AuthorizationRequired)
        {
            // The loop runs on _cts, not ct, so it outlives the caller's token.
            _connectLoop = Task.Run(() => ConnectLoopAsync(_cts.Token));
        }
    }

    /// <summary>Speaks the last confirmed transfer again. No network call; uses the local queue.</summary>
    public async Task RepeatLastAsync()
    {
        // The phrase is rebuilt with the current Verbalizer, so a language change also applies to
        // the repeat.
        if (LastAnnounced?.Phrase is null
            || !AnnouncementPhrase.TryCreate(LastAnnounced.Announcement.Amount, LastAnnounced.Announcement.Currency,
                Verbalizer, out var repeated))
        {
            return;
        }
        await _queue.EnqueueAsync(repeated).ConfigureAwait(false);
    }

    /// <summary>The language and symbol the next announcement uses, read each time so a change in the
    /// operator's window takes effect on the next one rather than after a restart.</summary>
    private VerbalizerOptions Verbalizer => _options.VerbalizerProvider?.Invoke() ?? _options.Verbalizer;

    /// <summary>
    /// Makes <c>ConnectLoopAsync</c>'s pending backoff delay expire and starts an attempt at once. Idempotent and a no-op
    /// while connected, mid-attempt, reconnecting, or stopped, so it never disturbs an in-flight handshake and never
    /// starts two overlapping attempts. Wakes only the loop that owns the backoff, never <c>_cts</c> and therefore never
    /// a supervisor tied to the whole client lifetime.
    /// </summary>
    public async Task RetryNowAsync()
    {
        // Connecting and Reconnecting are left to the attempt already running.
        if (_cts.IsCancellationRequested || _connection.State != HubConnectionState.Disconnected)
        {
            return;
        }

        // A loop waiting out its backoff is woken instead of starting a second attempt beside it.
        var wait = Volatile.Read(ref _retryWait);
        if (wait is not null)
        {
            // ObjectDisposedException in a narrow shutdown race is benign and must not surface to the UI.
            try { await wait.CancelAsync().ConfigureAwait(false); } catch (ObjectDisposedException) { }
            return;
        }

        var loop = _connectLoop;
        // A loop that is not waiting is mid-attempt and is left to finish.
        if (loop is not null && !loop.IsCompleted)
        {
            return;
        }

        Diagnostic?.Invoke("retry requested by user");
        // No loop is running, for example after a 403, so one attempt is made here with the loop
        // as fallback.
        if (!await TryConnectOnceAsync(_cts.Token).ConfigureAwait(false) && State != ConnectionState.AuthorizationRequired)
        {
            _connectLoop = Task.Run(() => ConnectLoopAsync(_cts.Token));
        }
    }

    /// <summary>Retries on a fixed schedule, forever (1s,2s,5s,10s,30s,30s,...), until connected or the client is stopped.</summary>
    private async Task ConnectLoopAsync(CancellationToken ct)
    {
        // A fresh policy for each loop, so every outage starts again at the shortest delay.
        var policy = new ForeverBackoffPolicy();
        long attempt = 0;
        // Also while connected but not caught up: TryConnectOnceAsync then asks again over the open connection.
        while (!ct.IsCancellationRequested
               && (_connection.State == HubConnectionState.Disconnected || State == ConnectionState.Disconnected))
        {
            // RetryNowAsync cancels only this wait, never a supervisor tied to the client lifetime.
            var delay = policy.NextRetryDelay(new RetryContext { PreviousRetryCount = attempt++ }) ?? TimeSpan.FromSeconds(30);
            // Linked to ct, so either shutdown or RetryNowAsync ends the delay. Each iteration
            // disposes its own source.
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
            Volatile.Write(ref _retryWait, wait);
            try
            {
                // Runs on the options' TimeProvider, so tests can advance it without waiting.
                await Task.Delay(delay, _options.Time, wait.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (OperationCanceledException)
            {
                // Only the user's request reaches here while ct is still live.
                Diagnostic?.Invoke("retry requested by user");
            }
            finally
            {
                // Cleared before the attempt, so RetryNowAsync never cancels a disposed source.
                // During the attempt it sees the loop running and returns.
                Volatile.Write(ref _retryWait, null);
            }

            // A 403 also ends the loop, since retrying with a rejected token cannot succeed.
            if (await TryConnectOnceAsync(ct).ConfigureAwait(false) || State == ConnectionState.AuthorizationRequired)
            {
                break;
            }
        }
    }

    /// <summary>Tries to open a connection once. Any failure just means "try again later" — the connect loop retries.</summary>
    private async Task<bool> TryConnectOnceAsync(CancellationToken ct)
    {
        try
        {
            SetState(ConnectionState.Connecting);
            // Skipped when the hub is already open after an earlier failed catch-up, so only the
            // calls below are repeated.
            if (_connection.State == HubConnectionState.Disconnected)
            {
                await _connection.StartAsync(ct).ConfigureAwait(false);
            }
            _resumed = false;
            SetState(ConnectionState.ResumingMissedEvents);
            // Device info first, then Resume under _gate. Today and plan come after and never fail
            // the attempt.
            await RefreshDeviceInfoAsync(ct).ConfigureAwait(false);
            await ResumeAsync(ct).ConfigureAwait(false);
            await LoadTodayAsync(ct).ConfigureAwait(false);
            await RefreshPlanAsync().ConfigureAwait(false);
            return true;
        }
        catch (HubException ex) when (ex.Message.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase))
        {
            // The 403 body, if there was one, is not attached to HubException — say what we know instead of "unknown".
            Diagnostic?.Invoke("access denied by the server (403)");
            SetState(ConnectionState.AuthorizationRequired);
            // Closed, so that RetryNowAsync can connect again once the device is paired anew.
            await _connection.StopAsync(CancellationToken.None).ConfigureAwait(false);
            DeviceTokenRejected?.Invoke();
            return false;
        }
        catch (OperationCanceledException)
        {
            // The client is stopping; no diagnostic is logged.
            return false;
        }
        catch (Exception ex)
        {
            // Without this every connect failure looks identical to the UI (a permanent "REINTENTANDO"), which is not debuggable.
            Diagnostic?.Invoke($"connect failed: {ex.GetType().Name}: {ex.Message}");
            SetState(ConnectionState.Disconnected);
            return false;
        }
    }

    private async Task RefreshDeviceInfoAsync(CancellationToken ct)
    {
        // Throws on failure, which callers treat as a failed connect or resume.
        var info = await _connection.InvokeAsync<DeviceInfo>(EventsHubContract.GetDeviceInfo, ct).ConfigureAwait(false);
        Device = info;
        Diagnostic?.Invoke($"connected as device {info.DeviceId} to account {info.DisplayName}");
        DeviceInfoChanged?.Invoke(info);
    }

    /// <summary>"What happened so far today." If it fails the account's view is an unknown, not a zero.</summary>
    private async Task LoadTodayAsync(CancellationToken ct)
    {
        try
        {
            var today = await _connection.InvokeAsync<TodaySummary>(EventsHubContract.GetToday, ct).ConfigureAwait(false);
            Diagnostic?.Invoke($"today: {today.Count} transfer(s){(today.Truncated ? " (list capped)" : "")}");
            TodayLoaded?.Invoke(today);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            Diagnostic?.Invoke($"today: not available ({ex.GetType().Name})");
        }
    }

    /// <summary>
    /// Answers the operator's "I missed it" button. Returns null when the server did not answer in time, which the
    /// window shows as "not confirmed" rather than as proof that the transfer did not arrive.
    /// </summary>
    public async Task<TodaySummary?> GetTodayAsync()
    {
        // Nothing is queued for later; without an open hub the answer is null at once.
        if (_cts.IsCancellationRequested || _connection.State != HubConnectionState.Connected)
        {
            return null;
        }
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            // The 10 s cap returns null through the catch below, while client shutdown still
            // propagates.
            timeout.CancelAfter(TimeSpan.FromSeconds(10));
            var today = await _connection.InvokeAsync<TodaySummary>(EventsHubContract.GetToday, timeout.Token).ConfigureAwait(false);
            TodayLoaded?.Invoke(today);
            return today;
        }
        catch (Exception ex) when (!_cts.IsCancellationRequested)
        {
            Diagnostic?.Invoke($"today: not available ({ex.GetType().Name})");
            return null;
        }
    }

    /// <summary>
    /// The account's standing. A reading the client cannot obtain is dropped rather than guessed at:
    /// the warning banner has to mean "the account said this", never "the app could not ask".
    /// </summary>
    public async Task RefreshPlanAsync()
    {
        if (_cts.IsCancellationRequested || _connection.State != HubConnectionState.Connected)
        {
            return;
        }
        try
        {
            // The server may answer null, which is stored and passed on as "not charged". A
            // failure instead leaves Plan unchanged.
            var plan = await _connection.InvokeAsync<PlanStatus>(EventsHubContract.GetPlan, _cts.Token).ConfigureAwait(false);
            Plan = plan;
            Diagnostic?.Invoke($"plan: {plan?.Kind.ToString() ?? "not charged"}");
            PlanLoaded?.Invoke(plan);
        }
        catch (Exception ex) when (!_cts.IsCancellationRequested)
        {
            Diagnostic?.Invoke($"plan: not available ({ex.GetType().Name})");
        }
    }

    private async Task ResumeAsync(CancellationToken ct)
    {
        // Held for the whole resume, so no live event is handled between reading the cursor and
        // replaying Missed.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var result = await _connection.InvokeAsync<ResumeResult>(EventsHubContract.Resume, new ResumeRequest(_state.LastSequence, _state.LedgerEpoch), ct).ConfigureAwait(false);

            // The server restarted against a fresh ledger (empty database). Its sequence numbers start over, so
            // the cursor we remember from this account is from a sequence space that no longer exists, and every
            // transfer from now on would look "<= LastSequence" and be silently dropped as already-seen. That is
            // how a server backup restore or a fresh install used to make the terminal mute with no error.
            // The epoch is what makes this unambiguous: without it, any new server whose counter had happened
            // to pass the cursor would be indistinguishable from a list that was truncated.
            bool epochChanged = _state.LedgerEpoch is not null && _state.LedgerEpoch != result.LedgerEpoch;
            // Re-base on first run, on a different epoch, or when the cursor is ahead of the
            // server. Example: local 120, server 40 gives a cursor of 40 and nothing is replayed.
            if (_state.LastSequence is null || epochChanged || _state.LastSequence > result.CurrentSequence)
            {
                Diagnostic?.Invoke(_state.LastSequence is null
                    ? $"resume: first login, starting at seq {result.CurrentSequence}"
                    : $"resume: ledger reset detected (epoch changed={epochChanged}, local seq {_state.LastSequence} > server seq {result.CurrentSequence}); re-basing to {result.CurrentSequence}");
                _state.LedgerEpoch = result.LedgerEpoch;
                _state.LastSequence = result.CurrentSequence;
                _resumed = true;
                SetState(MapHealth(_health));
                return;   // nothing older than CurrentSequence exists now, and everything newer will arrive over the live stream
            }

            // Replayed oldest first with live false, so entries older than FreshnessWindow are
            // shown silently. Each entry advances the cursor.
            foreach (var ann in result.Missed.OrderBy(m => m.Sequence))
            {
                await HandleLockedAsync(ann, live: false).ConfigureAwait(false);
            }
            Diagnostic?.Invoke($"resume: {result.Missed.Count} missed event(s), server seq {result.CurrentSequence}");
            // A truncated slice means the rest is not coming, so the cursor jumps, and Math.Max
            // never moves it back. Example: cursor 10, Missed 11..60 truncated, server 75 gives
            // 75.
            if (result.Truncated || result.CurrentSequence > (_state.LastSequence ?? 0))
            {
                _state.LastSequence = Math.Max(_state.LastSequence ?? 0, result.CurrentSequence);
            }
            _resumed = true;
            SetState(MapHealth(_health));
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task ProcessInboxAsync(CancellationToken ct)
    {
        try
        {
            // Events are handled one at a time, in arrival order.
            await foreach (var ann in _inbox.Reader.ReadAllAsync(ct).ConfigureAwait(false))
            {
                await _gate.WaitAsync(ct).ConfigureAwait(false);
                bool gap;
                try
                {
                    // A hole means missed events: resume rather than jump ahead in time. Before the connection
                    // has resumed, the Resume it is about to make fetches them.
                    gap = _state.LastSequence is { } last && ann.Sequence > last + 1;
                    if (!gap)
                    {
                        await HandleLockedAsync(ann, live: true).ConfigureAwait(false);
                    }
                }
                finally
                {
                    _gate.Release();
                }

                // Runs after the gate is released, because ResumeAsync takes _gate itself and
                // SemaphoreSlim is not reentrant.
                if (gap && _resumed)
                {
                    try
                    {
                        await ResumeAsync(ct).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested)
                    {
                        // The inbox is still read; the next gap or reconnect resumes again.
                        Diagnostic?.Invoke($"resume failed: {ex.GetType().Name}: {ex.Message}");
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>Caller holds <c>_gate</c>.</summary>
    private async Task HandleLockedAsync(TransferAnnouncement a, bool live)
    {
        var now = _options.Time.GetUtcNow();

        // Checked by recent EventId, and by sequence for anything evicted. A duplicate is reported
        // but not acked.
        if (_seenIds.Contains(a.EventId) || (_state.LastSequence is { } last && a.Sequence <= last))
        {
            EventHandled?.Invoke(new HandledEvent(a, EventOutcome.Duplicate, null, now));
            return;
        }

        // Remember and advance before the (slow) spoken announcement, so a reconnect mid-announcement never replays it.
        Remember(a.EventId);
        _state.LastSequence = a.Sequence;

        // A transfer whose amount the verbalizer cannot turn into words. The delivery is recorded
        // (so it is never retried) but nothing is spoken.
        if (!AnnouncementPhrase.TryCreate(a.Amount, a.Currency, Verbalizer, out var phrase))
        {
            EventHandled?.Invoke(new HandledEvent(a, EventOutcome.Rejected, null, now));
            if (_connection.State == HubConnectionState.Connected)
            {
                // Acked like an announced event, because the delivery is already recorded.
                _ = _connection.SendAsync(EventsHubContract.Ack, a.Sequence, CancellationToken.None);
            }
            return;
        }

        var outcome = EventOutcome.Announced;
        // Only replayed events can be stale. Live ones are always treated as fresh.
        if (!live && now - a.ConfirmedAt > _options.FreshnessWindow)
        {
            // Shown, never spoken: an old transfer surfacing loudly would look like something new.
            outcome = EventOutcome.ShownSilentlyStale;
        }
        else if (_queue.Muted)
        {
            outcome = EventOutcome.Muted;
        }
        else if (_options.SpeakChannel is { } voice && !voice(a.Channel ?? PaymentChannels.Transfer))
        {
            // The per-channel voice switch: this inflow is shown but not announced.
            outcome = EventOutcome.VoiceOff;
        }
        else
        {
            // Awaited while _gate is held, so live handling and Resume both wait for the enqueue.
            await _queue.EnqueueAsync(phrase).ConfigureAwait(false);
        }

        // The phrase text is kept for every outcome, so the UI can show what would have been said.
        var handled = new HandledEvent(a, outcome, phrase.Text, now);
        if (outcome == EventOutcome.Announced)
        {
            // Only queued announcements become the one that RepeatLastAsync speaks again.
            LastAnnounced = handled;
        }
        EventHandled?.Invoke(handled);

        if (_connection.State == HubConnectionState.Connected)
        {
            // Fire-and-forget: the store advances LastConfirmedSequence monotonically, so a lost ack is harmless.
            _ = _connection.SendAsync(EventsHubContract.Ack, a.Sequence, CancellationToken.None);
        }
    }

    /// <summary>Bounded memory of recent EventIds; the LastSequence check covers anything that ages out.</summary>
    private void Remember(Guid id)
    {
        // A known id is not enqueued twice, so the set and the queue stay the same size.
        if (!_seenIds.Add(id))
        {
            return;
        }

        _seenOrder.Enqueue(id);
        // Evicts oldest first and keeps at most 512 ids.
        while (_seenOrder.Count > RecentEventIdCapacity)
        {
            _seenIds.Remove(_seenOrder.Dequeue());
        }
    }

    /// <summary>
    /// Any health other than the three named maps to Unverified.
    /// </summary>
    private static ConnectionState MapHealth(IngestionHealth h) => h switch
    {
        IngestionHealth.Healthy => ConnectionState.Connected,
        IngestionHealth.AuthorizationRequired => ConnectionState.AuthorizationRequired,
        IngestionHealth.SubscriptionRequired => ConnectionState.SubscriptionRequired,
        _ => ConnectionState.Unverified,
    };

    private void SetState(ConnectionState s)
    {
        // A repeated state raises no StateChanged.
        if (State == s)
        {
            return;
        }

        State = s;
        StateChanged?.Invoke(s);
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return;
        }

        // Cancelled first, so the loops, the processor and the Closed handler see shutdown before
        // the hub is disposed.
        await _cts.CancelAsync().ConfigureAwait(false);
        // Completing the writer also ends ReadAllAsync, and any later TryWrite fails.
        _inbox.Writer.TryComplete();
        await _connection.DisposeAsync().ConfigureAwait(false);
        if (_processor is not null)
        {
            // The processor swallows its own cancellation, so this await does not throw on
            // shutdown.
            await _processor.ConfigureAwait(false);
        }
        if (_connectLoop is not null)
        {
            try { await _connectLoop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        }
        // Disposed last, after every task that waits on these has finished.
        _gate.Dispose();
        _cts.Dispose();
    }

    /// <summary>
    /// Always retries: fixed delays (0, 1s, 2s, 5s, 10s) while they run, then holds 30s indefinitely until connected.
    /// Per-retry jitter so a client fleet bouncing together doesn't reconnect in lockstep.
    /// </summary>
    private sealed class ForeverBackoffPolicy : IRetryPolicy
    {
        private static readonly TimeSpan[] Steps =
        [
            TimeSpan.Zero, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10),
        ];

        public TimeSpan? NextRetryDelay(RetryContext context)
        {
            // Never returns null — always another retry — just settles on 30s once the early steps are spent.
            var baseDelay = context.PreviousRetryCount < Steps.Length
                ? Steps[context.PreviousRetryCount]
                : TimeSpan.FromSeconds(30);

            // Up to 750ms of jitter per retry keeps a fleet from reconnecting in lockstep.
            return baseDelay + TimeSpan.FromMilliseconds(Random.Shared.Next(0, 750));
        }
    }
}
