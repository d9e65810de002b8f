using ZalsaRia.Speech;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;

namespace ZalsaRia.ClientCore;

/// <summary>Client configuration.</summary>
public sealed record ZalsaRiaClientOptions
{
    /// <summary>Base URL of the ZalsaRia server (without trailing paths).</summary>
    public required Uri ServerUrl { get; init; }

    /// <summary>Obtains the OIDC access token for the workstation account.</summary>
    public required Func<Task<string?>> AccessTokenProvider { get; init; }

    /// <summary>How far in the past missed events may be announced. Outside of it the event is
    /// marked stale and spoken only on request. Set to <see cref="Timeout.InfiniteTimeSpan"/> to disable.</summary>
    public TimeSpan FreshnessWindow { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>How the phrases are built (language, tone, template overrides).</summary>
    public VerbalizerOptions Verbalizer { get; init; } = VerbalizerOptions.Default;

    /// <summary>Live source of the verbalizer options, re-read for every event.
    /// Takes precedence over <see cref="Verbalizer"/> when it returns a value.</summary>
    public Func<VerbalizerOptions?>? VerbalizerProvider { get; init; }

    /// <summary>Per-channel speak filter consulted for every event, looked up live each
    /// time. A hub event's channel name is UUIDv7 hex (lowercase, no dashes) or a user account;
    /// personal <c>notify</c> events pass the recipient's account name. Return
    /// <c>false</c> to silence that event. Ignored once a handled-events subscriber is attached
    /// (that subscriber decides speaking itself).</summary>
    public Func<string, bool>? SpeakChannel { get; init; }

    /// <summary>Optional configuration of the underlying SignalR connection.</summary>
    public Action<HttpConnectionOptions>? ConfigureHttp { get; init; }

    /// <summary>Explicitly pins the transport. By default SignalR negotiates and downgrades
    /// <see cref="HttpTransportType.WebSockets"/> to <see cref="HttpTransportType.ServerSentEvents"/>
    /// if the socket does not open (proxies, firewalls, TSPlus/RDS setups). Set both flags here to try
    /// WebSockets first and fall back to SSE, or choose
    /// <see cref="HttpTransportType.LongPolling"/> as a last resort. Takes precedence over
    /// <see cref="ConfigureHttp"/>.</summary>
    public HttpTransportType? Transports { get; init; }

    /// <summary>Time source for heartbeats and delay measurement.</summary>
    public TimeProvider Time { get; init; } = TimeProvider.System;
}
