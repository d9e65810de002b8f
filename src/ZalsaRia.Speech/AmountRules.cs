namespace ZalsaRia.Speech;

/// <summary>
/// What counts as a payable amount, and how it splits into pesos and
/// centavos. Shared by all the verbalizers so they can never disagree
/// about what "a payment" is.
/// </summary>
internal static class AmountRules
{
    /// <summary>Well above any day's collection at a Posnet terminal.</summary>
    public const decimal MaxAmount = 999_999_999_999.99m;

    /// <summary>
    /// True for amounts that are announced: positive ARS amounts up to
    /// <see cref="MaxAmount"/> with at most two decimals.
    /// </summary>
    public static bool IsSpeakable(decimal amount, string currency)
        => string.Equals(currency, "ARS", StringComparison.OrdinalIgnoreCase)
           && amount > 0m && amount <= MaxAmount
           && decimal.Round(amount, 2) == amount;

    /// <summary>
    /// Unlike IsSpeakable, zero passes here and the currency is not checked.
    /// </summary>
    public static void ThrowIfInvalid(decimal amount)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(amount);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(amount, MaxAmount);
        // Decimal equality ignores scale, so 1.500 passes while 1.005 is rejected.
        if (decimal.Round(amount, 2) != amount)
            throw new ArgumentException("Amounts must have at most two decimals.", nameof(amount));
    }

    /// <summary>
    /// Expects an amount that passed these checks, so cents stay within 0–99: 1234.56 gives (1234,
    /// 56).
    /// </summary>
    public static (long Pesos, int Cents) Split(decimal amount)
    {
        var pesos = (long)decimal.Truncate(amount);
        return (pesos, (int)((amount - pesos) * 100m));
    }
}
