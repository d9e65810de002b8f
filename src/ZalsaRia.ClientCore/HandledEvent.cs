using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.ClientCore;

/// <summary>Record of one announcement as it was handled by this client.</summary>
public sealed record HandledEvent(
    TransferAnnouncement Announcement,
    EventOutcome Outcome,
    string? Phrase,
    DateTimeOffset HandledAt)
{
    /// <summary>Latency from server confirmation to client handling.</summary>
    public TimeSpan EndToEndLatency => HandledAt - Announcement.ConfirmedAt;
}
