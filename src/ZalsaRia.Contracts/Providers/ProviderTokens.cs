/*
 * Holds a provider's access token, optional refresh token, absolute expiry time and scopes.
 */
namespace ZalsaRia.Contracts.Providers;

public sealed record ProviderTokens(
    string AccessToken,
    string? RefreshToken,
    DateTimeOffset ExpiresAt,
    IReadOnlyList<string> Scopes);
