using System.Text.Json.Serialization;

namespace ZalsaRia.Contracts.Delivery;

/// <summary>Plan snapshot delivered by the Plans API.</summary>
/// <param name="Until">Period end (the 30-day trialling window); null for an open-ended or anonymous snapshot.</param>
/// <param name="DiscountPercent">Earned-discount percentage — informational only.</param>
/// <param name="Subscribed">Reserved for a future "paid plan" lane; not enforced while every feature is unrestricted.</param>
public sealed record PlanStatus(PlanKind Kind, DateTimeOffset? Until, int DiscountPercent, bool Subscribed);

/// <summary>Reconnect checkpoint carried on a Delivery.API reconnection.</summary>
/// <param name="LastSequence">The highest sequence the client has seen; null on first connect.</param>
/// <param name="LedgerEpoch">The client's last-known epoch; null on first connect.</param>
public sealed record ResumeRequest(long? LastSequence, string? LedgerEpoch = null);

/// <summary>Missed slice after a reconnect, paired with the pull API. New items only.</summary>
/// <param name="Missed">Missed announcements, oldest first (bounded; the client also pulls lossless history).</param>
/// <param name="Truncated">True when the missed slice was bounded.</param>
/// <param name="LedgerEpoch">The server's current epoch — a bump tells the client to drop cached items.</param>
public sealed record ResumeResult(long CurrentSequence, IReadOnlyList<TransferAnnouncement> Missed, bool Truncated, string LedgerEpoch);

/// <summary>Device info listed on the account page.</summary>
public sealed record DeviceInfo(Guid AccountId, string DisplayName, string DeviceId);

/// <summary>
/// Typed account status read from Ingestion.Health. Carries no received amount and no origin
/// remitter: <see cref="IngestionHealth"/> exposes a last-successful-pull time, never the received amount or the
/// sending senderIdentity.
/// </summary>
public sealed record AccountStatus(Guid AccountId, IngestionHealth Health, DateTimeOffset AsOf);

/// <summary>
/// The local calendar day's summary for the Today view. Built from lossless pull history
/// (<c>GET /transfers?from=&amp;to=</c>) — deliberately NOT the live push channel, because the window is bounded
/// while the day runs until midnight and pull is replay-complete with no loss (the lossless-path carve-out).
/// Sums announced amounts only: money never leaves the device, and the received-amount privacy
/// discipline on the push channel is untouched. The aggregate is a verifiable claim an announcement carries —
/// liquidity and the identity's real funds are the cashier's foreign-source PIN-gated lookup, so
/// no "received" total is claimed.
/// </summary>
public sealed record TodaySummary(DateOnly Day, int Count, decimal Total, IReadOnlyList<TransferAnnouncement> Events,
                                  bool Truncated)
{
    /// <summary>
    /// The Argentina local day containing <paramref name="now"/> (a clock instant):
    /// the calendar day in UTC-3, plus its [start, end) window in UTC for the pull, the same conversion stance as
    /// the voice middleware's prompt clock. The offset is fixed at UTC-3 — Argentina has not had DST since 2009 —
    /// so this names the right window for every caller.
    /// </summary>
    public static (DateOnly Day, DateTimeOffset From, DateTimeOffset ToExclusive) ArgentinaDay(DateTimeOffset now)
    {
        // Converted to UTC-3 first, so the calendar date is the local one, not UTC's. For example,
        // 02:00 UTC is 23:00 on the previous local day.
        var local = now.ToOffset(ArgentinaOffset);
        // Local midnight. The returned window runs from this midnight up to the next one, both in
        // UTC: 03:00Z to 03:00Z the following day.
        var dayStart = new DateTimeOffset(local.Year, local.Month, local.Day, 0, 0, 0, ArgentinaOffset);
        // local.DateTime is the wall-clock reading at UTC-3, so its date is the local day named in
        // the result.
        return (DateOnly.FromDateTime(local.DateTime), dayStart.ToUniversalTime(),
            dayStart.AddDays(1).ToUniversalTime());
    }

    /// <summary>Argentina's fixed UTC offset (UTC-3; no DST since 2009) — the one definition of "local day".</summary>
    public static readonly TimeSpan ArgentinaOffset = TimeSpan.FromHours(-3);
}
