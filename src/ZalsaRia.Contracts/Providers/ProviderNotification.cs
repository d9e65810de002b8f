/*
 * Records that carry an inbound webhook through validation and classification: the raw payload,
 * the account/transaction pair it refers to, the validation outcome with that pair, and the
 * decision on whether to announce the transaction.
 */
namespace ZalsaRia.Contracts.Providers;

/// <summary>
/// A raw inbound webhook payload.
/// </summary>
public sealed record ProviderNotification(
    string Provider,
    IReadOnlyDictionary<string, string> Headers,
    string Body,
    DateTimeOffset ReceivedAt);

/// <summary>
/// The account/transaction pair a notification refers to.
/// </summary>
public sealed record NotificationReference(string ProviderAccountId, string ProviderTransactionId);

public sealed record WebhookValidationResult(WebhookValidation Outcome, NotificationReference? Reference)
{
    /// <summary>
    /// A failed result carries no reference, so callers must check Reference for null before using
    /// it.
    /// </summary>
    public static WebhookValidationResult Fail(WebhookValidation outcome) => new(outcome, null);
}

public sealed record ClassificationResult(bool ShouldAnnounce, string? Reason)
{
    /// <summary>
    /// Announce always sets Reason to "confirmed-inbound", so both factories yield a non-null
    /// Reason.
    /// </summary>
    public static ClassificationResult Announce() => new(true, "confirmed-inbound");
    public static ClassificationResult Skip(string reason) => new(false, reason);
}
