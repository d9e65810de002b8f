namespace ZalsaRia.ClientCore;

/// <summary>
/// Reported through ZalsaRiaClient.StateChanged, which fires only when the value actually changes.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,

    /// <summary>Connected, and catching up on the events missed while away.</summary>
    ResumingMissedEvents,

    /// <summary>The server is reachable, but announcements are not verified as arriving through this connection.</summary>
    Unverified,

    /// <summary>Reachable, and the token is rejected.</summary>
    AuthorizationRequired,

    /// <summary>The device is paired, but the account has no subscription.</summary>
    SubscriptionRequired,
}
