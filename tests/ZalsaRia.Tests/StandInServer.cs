using Microsoft.AspNetCore.Builder;
using System.Net.Http.Json;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Server;
using ZalsaRia.Speech;

namespace ZalsaRia.Tests;

/// <summary>The stand-in server started in the test on 127.0.0.1, and a client wired to it as the example wires it.</summary>
internal sealed class StandInServer : IAsyncDisposable
{
    public const string DevToken = "dev-token";
    private readonly WebApplication _app;
    private readonly HttpClient _http = new();

    private StandInServer(WebApplication app, Uri url)
    {
        _app = app;
        Url = url;
    }

    public Uri Url { get; }

    public static async Task<StandInServer> StartAsync(int port = 0, params string[] settings)
    {
        // Port 0 lets the OS choose a free port, and any extra settings are appended after the
        // fixed arguments.
        var app = StandIn.Build(["--urls", $"http://127.0.0.1:{port}", "--Logging:LogLevel:Default=Warning",
            "--DevDeviceToken=" + DevToken, .. settings]);
        await app.StartAsync();
        // The bound address is read from app.Urls only after StartAsync, so a port of 0 resolves
        // to the real port here.
        return new StandInServer(app, new Uri(app.Urls.First()));
    }

    public async Task<TransferAnnouncement> PostTransferAsync(decimal amount, string currency = "ARS",
        string channel = PaymentChannels.Transfer, bool deliver = true)
    {
        using var response = await _http.PostAsJsonAsync(new Uri(Url, "/transfers"),
            new { amount, currency, channel, deliver });
        // A non-success status throws before the body is read, and the null-forgiving operator
        // assumes the body holds an announcement.
        return (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<TransferAnnouncement>())!;
    }

    public async Task PostAsync(string path, object? body = null)
        => (await _http.PostAsJsonAsync(new Uri(Url, path), body ?? new { })).EnsureSuccessStatusCode().Dispose();

    public async ValueTask DisposeAsync()
    {
        _http.Dispose();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

/// <summary>A ZalsaRiaClient with a recording voice, and what it reported.</summary>
internal sealed class TestClient : IAsyncDisposable
{
    private readonly List<HandledEvent> _handled = [];

    public TestClient(Uri server, string token, IClientStateStore? store = null, Func<ZalsaRiaClientOptions, ZalsaRiaClientOptions>? with = null)
    {
        Queue = new AnnouncementQueue(() => Voice);
        // The provider reads Token on every call, so assigning Token later changes the token the
        // client sends from then on.
        var options = new ZalsaRiaClientOptions { ServerUrl = server, AccessTokenProvider = () => Task.FromResult<string?>(Token) };
        Token = token;
        Client = new ZalsaRiaClient(with?.Invoke(options) ?? options, store ?? new InMemoryClientStateStore(), Queue);
        Client.EventHandled += e => { lock (_handled) _handled.Add(e); };
    }

    public string Token { get; set; }
    public RecordingVoice Voice { get; } = new();
    public AnnouncementQueue Queue { get; }
    public ZalsaRiaClient Client { get; }

    public List<HandledEvent> Handled
    {
        // A copy is made under the lock, so callers can enumerate it while the EventHandled
        // handler keeps adding.
        get { lock (_handled) return [.. _handled]; }
    }

    public async Task WaitForHandledAsync(int count) => await Eventually.TrueAsync(() => Handled.Count >= count, $"{count} handled events");

    public async Task WaitForStateAsync(ConnectionState state) => await Eventually.TrueAsync(() => Client.State == state, state.ToString());

    public async ValueTask DisposeAsync()
    {
        // The client is disposed before the queue it was given.
        await Client.DisposeAsync();
        await Queue.DisposeAsync();
    }
}

internal static class Eventually
{
    public static async Task TrueAsync(Func<bool> condition, string what)
    {
        // A thousand polls spaced by 10 ms delays wait at least about ten seconds before the
        // TimeoutException.
        for (var i = 0; i < 1000; i++)
        {
            if (condition()) return;
            await Task.Delay(10);
        }
        throw new TimeoutException("never saw " + what);
    }
}
