/*
 * Drives pairing and the connection client against StandInServer, a local server started for each
 * test, and checks the client's state, handled outcomes, spoken text and stored sequence.
 * TestClient exposes the client, a recording voice, the queue and a list of handled events.
 * Transfers are pushed through the server, and tests wait on those lists or on the state, because
 * delivery and speech are asynchronous. Reconnects are driven by stopping a server and starting a
 * new one on the same port; a DeviceInfoChanged hook or a held store injects work at a chosen
 * point of the connect sequence.
 */
using System.Net;
using System.Net.Sockets;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.Tests;

public class PairingTests
{
    [Fact]
    public async Task Good_code_wrong_code_too_many_wrong_codes_and_no_server()
    {
        using var http = new HttpClient();
        Uri url;
        // Settings are given as command-line style arguments: a fixed pairing code and a limit of
        // two wrong codes.
        await using (var server = await StandInServer.StartAsync(settings: ["--PairingCode=424242", "--MaxWrongCodes=2"]))
        {
            url = server.Url;
            // PairAsync returns a (result, failure) tuple; on success the failure is None.
            var (paired, failure) = await DevicePairing.PairAsync(http, url, "424242", "caja 1");
            Assert.Equal(PairingFailure.None, failure);
            Assert.False(string.IsNullOrEmpty(paired!.DeviceId));
            // The paired token must be accepted at connect, and the device id reported afterwards
            // must match the pairing.
            await using (var client = new TestClient(url, paired.Token))
            {
                await client.Client.StartAsync();
                Assert.Equal(ConnectionState.Connected, client.Client.State);
                Assert.Equal(paired.DeviceId, client.Client.Device!.DeviceId);
            }

            Assert.Equal((null, PairingFailure.InvalidCode), await DevicePairing.PairAsync(http, url, "000000", "caja 2"));
            Assert.Equal((null, PairingFailure.InvalidCode), await DevicePairing.PairAsync(http, url, "111111", "caja 2"));
            // Two wrong codes reach MaxWrongCodes=2, so the third attempt is refused with
            // TooManyAttempts even though its code is right.
            Assert.Equal((null, PairingFailure.TooManyAttempts), await DevicePairing.PairAsync(http, url, "424242", "caja 2"));
        }
        // url was captured before the server was disposed; the same address now yields
        // ServerUnavailable as a result, not an exception.
        Assert.Equal((null, PairingFailure.ServerUnavailable), await DevicePairing.PairAsync(http, url, "424242", "caja 3"));
    }
}

public class ClientAgainstStandInTests
{
    [Fact]
    public async Task Connect_loads_today_and_plan_announces_a_transfer_and_repeats_it()
    {
        // The transfer posted before the client connects shows up in today's list and must not be
        // spoken.
        await using var server = await StandInServer.StartAsync(settings: ["--Plan=Paid"]);
        var earlier = await server.PostTransferAsync(500m);
        await using var client = new TestClient(server.Url, StandInServer.DevToken);
        TodaySummary? loaded = null;
        PlanStatus? plan = null;
        client.Client.TodayLoaded += t => loaded = t;
        client.Client.PlanLoaded += p => plan = p;

        await client.Client.StartAsync();
        Assert.Equal(ConnectionState.Connected, client.Client.State);
        Assert.Equal([earlier.EventId], loaded!.Events.Select(e => e.EventId));
        Assert.Equal(PlanKind.Paid, plan!.Kind);
        Assert.Empty(client.Voice.Said); // first connect starts at the server's sequence

        await server.PostTransferAsync(18_750m);
        // Handling and speech are separate asynchronous steps, so each is waited for separately.
        await client.WaitForHandledAsync(1);
        Assert.Equal(EventOutcome.Announced, client.Handled[0].Outcome);
        await client.Voice.WaitForAsync(1);
        Assert.Equal("Recibiste dieciocho mil setecientos cincuenta pesos.", client.Voice.Said[0]);

        var today = await client.Client.GetTodayAsync();
        // 500 + 18,750 = 19,250 over two events.
        Assert.Equal((2, 19_250m), (today!.Count, today.Total));

        // RepeatLastAsync speaks the last phrase again with identical text.
        await client.Client.RepeatLastAsync();
        await client.Voice.WaitForAsync(2);
        Assert.Equal(client.Voice.Said[0], client.Voice.Said[1]);
    }

    [Fact]
    public async Task Duplicates_are_dropped_and_a_gap_resumes_the_missed_events_in_order()
    {
        await using var server = await StandInServer.StartAsync();
        await using var client = new TestClient(server.Url, StandInServer.DevToken);
        await client.Client.StartAsync();

        await server.PostTransferAsync(1m);
        await client.WaitForHandledAsync(1);
        // Resending transfer 1 delivers sequence 1 a second time; the client records it as
        // Duplicate and does not speak it.
        await server.PostAsync("/transfers/1/resend");
        await client.WaitForHandledAsync(2);
        Assert.Equal(EventOutcome.Duplicate, client.Handled[1].Outcome);

        // deliver: false stores 2 and 3 on the server without pushing them; when 4 arrives the
        // client sees a gap after 1 and must fetch 2 and 3 before handling 4.
        await server.PostTransferAsync(2m, deliver: false);
        await server.PostTransferAsync(3m, deliver: false);
        await server.PostTransferAsync(4m);
        await client.WaitForHandledAsync(5);
        // The handled list keeps the duplicate, while the voice says each amount once.
        Assert.Equal([1L, 1L, 2L, 3L, 4L], client.Handled.Select(e => e.Announcement.Sequence));
        await client.Voice.WaitForAsync(4);
        Assert.Equal(["Recibiste un peso.", "Recibiste dos pesos.", "Recibiste tres pesos.", "Recibiste cuatro pesos."], client.Voice.Said);
    }

    [Fact]
    public async Task A_live_transfer_before_the_resume_does_not_skip_the_missed_ones()
    {
        await using var server = await StandInServer.StartAsync();
        await server.PostTransferAsync(1m);
        await server.PostTransferAsync(2m, deliver: false);
        // The store starts at LastSequence 1, so connecting must resume sequence 2.
        await using var client = new TestClient(server.Url, StandInServer.DevToken, new InMemoryClientStateStore { LastSequence = 1 });
        // Pushed while the device info is still being fetched, before the resume asks for what was missed.
        client.Client.DeviceInfoChanged += _ =>
        {
            // Blocks inside the handler, then gives the live push of 3 up to 500 ms to be handled;
            // the expected order [2, 3] needs the client to hold 3 until 2 has been resumed.
            server.PostTransferAsync(3m).GetAwaiter().GetResult();
            SpinWait.SpinUntil(() => client.Handled.Count > 0, TimeSpan.FromMilliseconds(500));
        };

        await client.Client.StartAsync();
        await client.WaitForHandledAsync(2);
        Assert.Equal([2L, 3L], client.Handled.Select(e => e.Announcement.Sequence));
        await client.Voice.WaitForAsync(2);
        Assert.Equal(["Recibiste dos pesos.", "Recibiste tres pesos."], client.Voice.Said);
    }

    [Fact]
    public async Task A_failed_catch_up_after_connecting_or_reconnecting_is_tried_again()
    {
        // Not under await using, because the test disposes it itself to force a reconnect.
        var first = await StandInServer.StartAsync();
        await using var client = new TestClient(first.Url, StandInServer.DevToken);
        var calls = 0;
        // The first connection's and the reconnection's device info fail once each.
        client.Client.DeviceInfoChanged += _ =>
        {
            // Calls 1 and 3 are the first attempt of each catch-up; both throw, so the expected
            // speech at the end needs the client to retry after each failure.
            if (++calls is 1 or 3) throw new InvalidOperationException("device info failed");
        };

        await client.Client.StartAsync();
        await client.WaitForStateAsync(ConnectionState.Connected);

        // The port is reused, so the client's existing URL reaches the restarted server.
        var port = first.Url.Port;
        await first.DisposeAsync();
        await client.WaitForStateAsync(ConnectionState.Reconnecting);
        await using var restarted = await StandInServer.StartAsync(port);
        await client.WaitForStateAsync(ConnectionState.Connected);
        await restarted.PostTransferAsync(9m);
        await client.Voice.WaitForAsync(1);
        Assert.Equal(["Recibiste nueve pesos."], client.Voice.Said);
    }

    [Fact]
    public async Task A_resume_after_a_gap_that_fails_does_not_stop_the_announcements()
    {
        // The store lets the test freeze a resume at the moment it reads LedgerEpoch.
        var store = new HeldStore();
        var first = await StandInServer.StartAsync();
        await using var client = new TestClient(first.Url, StandInServer.DevToken, store);
        await client.Client.StartAsync();

        await first.PostTransferAsync(1m, deliver: false);
        // Transfer 1 is not delivered, so delivering 2 leaves a gap; with Hold set, the resume's
        // epoch read blocks.
        store.Hold = true;
        await first.PostTransferAsync(2m);          // a gap: its resume is held until the connection is gone
        // The getter releases Held, so this wait ends once the resume is blocked inside it.
        await store.Held.WaitAsync();
        var port = first.Url.Port;
        await first.DisposeAsync();
        await client.WaitForStateAsync(ConnectionState.Reconnecting);
        // Go is released only after the client is Reconnecting, so the held resume continues
        // against a dropped connection and fails.
        store.Go.Release();

        await using var restarted = await StandInServer.StartAsync(port);
        await client.WaitForStateAsync(ConnectionState.Connected);
        await restarted.PostTransferAsync(6m);
        await client.Voice.WaitForAsync(1);
        // The failed resume must not stop later announcements; only the transfer on the restarted
        // server is spoken.
        Assert.Equal(["Recibiste seis pesos."], client.Voice.Said);
    }

    /// <summary>A store whose epoch, once held, is read only when the test lets it: a resume caught before it asks.</summary>
    private sealed class HeldStore : IClientStateStore
    {
        private string? _epoch;
        /// <summary>
        /// volatile because the test thread sets it and the client's thread reads it.
        /// </summary>
        public volatile bool Hold;
        public SemaphoreSlim Held { get; } = new(0);
        public SemaphoreSlim Go { get; } = new(0);
        public long? LastSequence { get; set; }

        public string? LedgerEpoch
        {
            get
            {
                // Hold is cleared before signalling, so only the first read after it is set
                // blocks; Go.Wait blocks the reading thread itself.
                if (Hold)
                {
                    Hold = false;
                    Held.Release();
                    Go.Wait();
                }
                return _epoch;
            }
            set => _epoch = value;
        }

        /// <summary>
        /// Everything lives in memory, so there is nothing to flush.
        /// </summary>
        public void Flush() { }
    }

    [Fact]
    public async Task A_new_ledger_epoch_rebases_without_announcing_old_events()
    {
        // One store is shared by both clients, so the cursor and epoch carry over to the restarted
        // server.
        var store = new InMemoryClientStateStore();
        int port;
        await using (var first = await StandInServer.StartAsync())
        {
            port = first.Url.Port;
            await using var client = new TestClient(first.Url, StandInServer.DevToken, store);
            await client.Client.StartAsync();
            await first.PostTransferAsync(1m);
            await first.PostTransferAsync(2m);
            await first.PostTransferAsync(3m);
            await client.WaitForHandledAsync(3);
        }
        Assert.Equal(3, store.LastSequence);

        // The restarted server starts a new ledger, and transfer 7 becomes its sequence 1 before
        // the client connects.
        await using var restarted = await StandInServer.StartAsync(port);
        await restarted.PostTransferAsync(7m);
        await using var again = new TestClient(restarted.Url, StandInServer.DevToken, store);
        await again.Client.StartAsync();
        // On a different epoch the client rebases to the server's current sequence 1 instead of
        // resuming from 3, and 7 is not announced.
        Assert.Equal(1, store.LastSequence);
        await restarted.PostTransferAsync(8m);
        await again.WaitForHandledAsync(1);
        // Transfer 8 is sequence 2 of the new ledger and the only event handled.
        Assert.Equal([2L], again.Handled.Select(e => e.Announcement.Sequence));
        await again.Voice.WaitForAsync(1);
        Assert.Equal(["Recibiste ocho pesos."], again.Voice.Said);
    }

    [Fact]
    public async Task Stale_muted_voice_off_and_rejected_outcomes()
    {
        await using var server = await StandInServer.StartAsync();
        // A zero freshness window makes any event that is not handled at once stale; SpeakChannel
        // turns voice off for QR payments.
        await using var client = new TestClient(server.Url, StandInServer.DevToken, with: o => o with
        {
            FreshnessWindow = TimeSpan.Zero,
            SpeakChannel = channel => channel != PaymentChannels.Qr,
        });
        await client.Client.StartAsync();

        await server.PostTransferAsync(10m, channel: PaymentChannels.Qr);
        await server.PostTransferAsync(10m, currency: "USD");
        await client.WaitForHandledAsync(2);
        // Muting the queue turns the outcome into Muted.
        client.Queue.Muted = true;
        await server.PostTransferAsync(11m);
        await client.WaitForHandledAsync(3);
        client.Queue.Muted = false;
        // With a zero window, both the resumed 12 and the live 13 count as stale and are only
        // shown.
        await server.PostTransferAsync(12m, deliver: false);
        await server.PostTransferAsync(13m);
        await client.WaitForHandledAsync(5);

        Assert.Equal([EventOutcome.VoiceOff, EventOutcome.Rejected, EventOutcome.Muted, EventOutcome.ShownSilentlyStale, EventOutcome.ShownSilentlyStale],
            client.Handled.Select(e => e.Outcome));
        Assert.Null(client.Handled[1].Phrase);
        Assert.Empty(client.Voice.Said);
    }

    [Fact]
    public async Task Unknown_token_is_rejected_and_pairing_again_reconnects()
    {
        await using var server = await StandInServer.StartAsync();
        // An unknown token puts the client in AuthorizationRequired and raises DeviceTokenRejected
        // exactly once.
        await using var client = new TestClient(server.Url, "not-a-token");
        var rejected = 0;
        client.Client.DeviceTokenRejected += () => rejected++;
        await client.Client.StartAsync();
        Assert.Equal(ConnectionState.AuthorizationRequired, client.Client.State);
        Assert.Equal(1, rejected);

        await server.PostTransferAsync(5m);
        using var http = new HttpClient();
        // The client reads Token when connecting, so a new pairing followed by RetryNowAsync
        // connects without building a new client.
        client.Token = (await DevicePairing.PairAsync(http, server.Url, "123456", "caja")).Result!.Token;
        await client.Client.RetryNowAsync();
        Assert.Equal(ConnectionState.Connected, client.Client.State);
        Assert.Empty(client.Handled); // an event from before the device was paired is not announced
    }

    [Fact]
    public async Task Account_status_moves_the_state()
    {
        await using var server = await StandInServer.StartAsync();
        await using var client = new TestClient(server.Url, StandInServer.DevToken);
        await client.Client.StartAsync();

        // Health changes sent by the server move the client's state while it stays connected;
        // Healthy maps back to Connected.
        await server.PostAsync("/status", new { health = "SubscriptionRequired" });
        await client.WaitForStateAsync(ConnectionState.SubscriptionRequired);
        await server.PostAsync("/status", new { health = "Unverified" });
        await client.WaitForStateAsync(ConnectionState.Unverified);
        await server.PostAsync("/status", new { health = "Healthy" });
        await client.WaitForStateAsync(ConnectionState.Connected);
    }

    [Fact]
    public async Task Retry_now_connects_once_the_server_is_back()
    {
        // Port 0 lets the OS pick a free port; stopping the listener leaves that port closed, so
        // the first connect is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The backoff's clock never fires, so only RetryNowAsync can start the next attempt.
        await using var client = new TestClient(new Uri($"http://127.0.0.1:{port}"), StandInServer.DevToken,
            with: o => o with { Time = new ManualTime() });
        await client.Client.StartAsync();
        // StartAsync returns after the first attempt fails, leaving the client Disconnected.
        Assert.Equal(ConnectionState.Disconnected, client.Client.State);

        await using var server = await StandInServer.StartAsync(port);
        // The 200 ms pause shows that no retry happens on its own while the clock is manual.
        await Task.Delay(200);
        Assert.Equal(ConnectionState.Disconnected, client.Client.State);
        // Asked again until it takes: a request that lands before the backoff wait starts is a no-op.
        await Eventually.TrueAsync(() =>
        {
            // The task is discarded; every poll of Eventually.TrueAsync issues a fresh retry until
            // one lands during the backoff wait.
            _ = client.Client.RetryNowAsync();
            return client.Client.State == ConnectionState.Connected;
        }, "Connected after RetryNowAsync");
    }
}
