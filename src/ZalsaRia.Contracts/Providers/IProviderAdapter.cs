/*
 * Defines what a payment-provider adapter must do: exchange an OAuth code for tokens, refresh
 * them, fetch transactions, check incoming webhooks and classify each transaction. In the enums
 * below, Unknown comes first, so it is value 0 and the default for any unset field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaRia.Contracts.Providers;

public interface IProviderAdapter
{
    string Name { get; }

    /// Exchange an OAuth authorization code (PKCE) for provider tokens.
    Task<ProviderTokens> ConnectAsync(
        string authorizationCode,
        string redirectUri,
        string codeVerifier,
        CancellationToken ct);

    /// <summary>
    /// Gets new tokens from a stored refresh token, unlike ConnectAsync, which needs the one-time
    /// code and the PKCE verifier.
    /// </summary>
    Task<ProviderTokens> RefreshAsync(string refreshToken, CancellationToken ct);

    /// Pull recent transactions.
    Task<IReadOnlyList<ProviderTransaction>> ListRecentAsync(
        string providerAccountId,
        DateTimeOffset since,
        CancellationToken ct);

    /// <summary>
    /// Fetches a single transaction by its provider id within one provider account, while
    /// ListRecentAsync pulls by time window.
    /// </summary>
    Task<ProviderTransaction> GetByIdAsync(
        string providerAccountId,
        string providerTransactionId,
        CancellationToken ct);

    /// <summary>
    /// Synchronous, unlike the fetch and token methods.
    /// </summary>
    WebhookValidationResult ValidateWebhook(ProviderNotification notification);

    /// Normalise a single provider transaction into a canonical classification.
    ClassificationResult ClassifyTransaction(ProviderTransaction transaction);
}

public enum TransactionDirection
{
    Unknown,
    Inbound,
    Outbound,
}

public enum TransactionKind
{
    Unknown,
    InboundTransfer,
    WalletTransfer,
    QrPayment,
    PaymentLinkPayment,
}

public enum TransactionStatus
{
    Unknown,
    Pending,
    InProcess,
    Confirmed,
    Rejected,
    Cancelled,
    Refunded,
    ChargedBack,
}

/// <summary>
/// Valid is member 0, so default(WebhookValidation) equals Valid.
/// </summary>
public enum WebhookValidation
{
    Valid,
    InvalidSignature,
    Stale,
    Malformed,
}
