/*
 * Defines a provider-neutral transaction record and a mapping from a transaction kind to a short
 * channel name.
 */
namespace ZalsaRia.Contracts.Providers;

/// <summary>
/// Provider-neutral view of one transaction.
/// </summary>
public sealed record ProviderTransaction(
    string ProviderAccountId,
    string ProviderTransactionId,
    TransactionDirection Direction,
    TransactionKind Kind,
    TransactionStatus Status,
    decimal Amount,
    string Currency,
    DateTimeOffset? ConfirmedAt,
    bool IsLiveMode);

public static class TransactionKinds
{
    /// <summary>
    /// Only QrPayment and PaymentLinkPayment get their own channel names; every other kind,
    /// including any added later, falls back to "transfer".
    /// </summary>
    public static string ToChannel(this TransactionKind kind) =>
        kind switch
        {
            TransactionKind.QrPayment => "qr",
            TransactionKind.PaymentLinkPayment => "payment_link",
            _ => "transfer",
        };
}
