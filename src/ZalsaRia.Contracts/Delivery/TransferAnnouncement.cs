/*
 * Immutable record for one confirmed transfer, where Channel falls back to "transfer" when
 * omitted, so callers pass it only for other channels.
 */
using System;

namespace ZalsaRia.Contracts.Delivery;

public sealed record TransferAnnouncement(
    Guid EventId,
    Guid AccountId,
    long Sequence,
    decimal Amount,
    string Currency,
    DateTimeOffset ConfirmedAt,
    DateTimeOffset PublishedAt,
    string Channel = PaymentChannels.Transfer);
