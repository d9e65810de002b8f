using ZalsaRia.Speech;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;

namespace ZalsaRia.ClientCore;

/// <summary>Observable connection state. Required by §17.6 — the terminal must make trust visible.</summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    ResumingMissedEvents,
    /// <summary>The account is not entitled, or the email has not been confirmed. Warn — never silence.</summary>
    Unverified,
    /// <summary>The provider's session ended; the operator must paste a new one. Warn — never silence.</summary>
    AuthorizationRequired,
    /// <summary>The device's trial ended or the account has no active plan. Warn — never pretend transactions are being monitored.</summary>
    SubscriptionRequired,
}

public sealed class ZalsaRiaClientOptions
{
    public required Uri ServerUrl { get; init; }
    public required Func<Task<string?>> AccessTokenProvider { get; init; }
    public required VerbalizerOptions Verbalizer { get; init; }

    /// <summary>
    /// The verbalizer to announce with, read at the moment of announcing.
    ///
    /// <see cref="Verbalizer"/> is captured once, so switching the operator's language there and only
    /// rebuilding the verbalizer left the client announcing in the old one until it was restarted.
    /// The operator window supplies this so a change of language takes effect on the next announcement.
    /// </summary>
    public Func<VerbalizerOptions>? VerbalizerProvider { get; init; }

    /// <summary>
    /// Per-inflow voice switch, asked at the moment a Channel event is announced. A channel
    /// that answers <c>false</c> is shown on the terminal but not spoken, and the outcome is
    /// recorded as such. Unset, every Channel is spoken.
    /// </summary>
    public Func<string, bool>? SpeakChannel { get; init; }

    public HttpTransportType? Transports { get; init; }
    /// <summary>Test hook — production uses the system HttpMessageHandler (proxy, TLS, chain handling are not reimplemented).</summary>
    public Action<HttpConnectionOptions>? ConfigureHttp { get; init; }
    /// <summary>Injected so reconnect/freshness logic is testable without wall-clock waits.</summary>
    public TimeProvider Time { get; init; } = TimeProvider.System;

    /// <summary>
    /// How old a transfer may be before it is shown without being spoken. From config: default 5 minutes.
    /// </summary>
    public TimeSpan FreshnessWindow { get; init; } = TimeSpan.FromMinutes(5);
}
