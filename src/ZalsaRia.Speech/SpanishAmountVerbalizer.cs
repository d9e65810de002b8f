/*
 * Turns a decimal peso amount into es-AR words. TryVerbalize first checks AmountRules.IsSpeakable,
 * then Verbalize validates the amount, splits it into whole pesos and cents, and joins number
 * words with the currency noun. Number breaks a count into millions, thousands and a remainder
 * below a thousand, and spells each group from three word tables. For 18750 it yields thousands 18
 * → "dieciocho mil" and rest 750 → "setecientos" plus Tens[5] "cincuenta".
 */
using System.Globalization;

namespace ZalsaRia.Speech;

/// <summary>
/// Turns a peso amount into es-AR words:
///
///   1       → un peso
///   21      → veintiún pesos
///   18750   → dieciocho mil setecientos cincuenta pesos
///   1000000 → un millón de pesos
///
/// Cents.Spoken reads the cents after "con"; cents alone read on their own
/// ("cincuenta centavos"). Cents.Dropped leaves them out.
/// </summary>
public static class SpanishAmountVerbalizer
{
    public const string Currency = "peso";
    public const string CurrencyPlural = "pesos";

    /// <summary>
    /// Indexed directly by values 0 to 29, which covers every irregular form; entries 1 and 21 are
    /// the short "un" and "veintiún" used before a masculine noun.
    /// </summary>
    private static readonly string[] Small =
    [
        "cero", "un", "dos", "tres", "cuatro", "cinco", "seis", "siete", "ocho", "nueve",
        "diez", "once", "doce", "trece", "catorce", "quince", "dieciséis", "diecisiete", "dieciocho", "diecinueve",
        "veinte", "veintiún", "veintidós", "veintitrés", "veinticuatro", "veinticinco", "veintiséis", "veintisiete",
        "veintiocho", "veintinueve",
    ];

    /// <summary>
    /// Entries 0 to 2 stay empty because BelowThousand reads Small for any remainder under 30.
    /// </summary>
    private static readonly string[] Tens =
        ["", "", "", "treinta", "cuarenta", "cincuenta", "sesenta", "setenta", "ochenta", "noventa"];

    /// <summary>
    /// Index 1 is "ciento"; an exact 100 never reaches this table because BelowThousand returns
    /// "cien" first.
    /// </summary>
    private static readonly string[] Hundreds =
    [
        "", "ciento", "doscientos", "trescientos", "cuatrocientos", "quinientos", "seiscientos", "setecientos",
        "ochocientos", "novecientos",
    ];

    /// <summary>False for amounts <see cref="AmountRules.IsSpeakable"/> would not say.</summary>
    public static bool TryVerbalize(decimal amount, string currency, out string words,
                                    VerbalizerOptions? options = null)
    {
        words = string.Empty;
        if (!AmountRules.IsSpeakable(amount, currency)) return false;
        words = Verbalize(amount, options ?? VerbalizerOptions.Default);
        return true;
    }

    public static string Verbalize(decimal amount, VerbalizerOptions? options = null)
    {
        options ??= VerbalizerOptions.Default;
        AmountRules.ThrowIfInvalid(amount);
        var (pesos, cents) = AmountRules.Split(amount);
        // Cents are read only in Spoken mode and only when they are nonzero, so 12.00 never gets a
        // "con".
        var announceCents = options.Cents == CentsMode.Spoken && cents > 0;

        string words;
        // With zero pesos the cents stand alone, so 0.50 gives "cincuenta centavos". Zero pesos
        // without spoken cents gives "cero pesos".
        if (pesos == 0 && announceCents)
            words = Cents(cents);
        else
        {
            // "un millón de pesos", but "un millón quinientos mil pesos".
            var de = pesos >= 1_000_000 && pesos % 1_000_000 == 0 ? " de " : " ";
            // For 1500000 the remainder is nonzero, so the separator is a space: "un millón
            // quinientos mil pesos".
            words = Number(pesos) + de + (pesos == 1 ? Currency : CurrencyPlural);
            if (announceCents) words += " con " + Cents(cents);
        }

        // words is never empty, because Number returns at least "cero", so indexing words[0] is
        // safe.
        return options.Capitalize
            ? char.ToUpper(words[0], CultureInfo.GetCultureInfo("es-AR")) + words[1..]
            : words;
    }

    /// <summary>The cardinal as it stands before a masculine noun: "un", "veintiún", "ciento un".</summary>
    public static string Number(long n)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(n);
        if (n == 0) return Small[0];

        var millions = n / 1_000_000;
        // The remainder is below 1,000,000, so it always fits in an int.
        var rest = (int)(n % 1_000_000);
        var parts = new List<string>(2);
        if (millions == 1) parts.Add("un millón");
        else if (millions > 1) parts.Add(BelowMillion((int)millions) + " millones");
        if (rest > 0) parts.Add(BelowMillion(rest));
        return string.Join(' ', parts);
    }

    private static string Cents(int cents) => Number(cents) + (cents == 1 ? " centavo" : " centavos");

    private static string BelowMillion(int n) // 1..999999
    {
        var thousands = n / 1000;
        var rest = n % 1000;
        var parts = new List<string>(2);
        if (thousands == 1) parts.Add("mil"); // mil, never un mil
        else if (thousands > 1) parts.Add(BelowThousand(thousands) + " mil");
        if (rest > 0) parts.Add(BelowThousand(rest));
        return string.Join(' ', parts);
    }

    private static string BelowThousand(int n) // 1..999
    {
        // 121 gives "ciento veintiún", 35 gives "treinta y cinco", and 31 gives "treinta y un".
        if (n == 100) return "cien";
        var hundreds = Hundreds[n / 100];
        var rest = n % 100;
        var tail = rest switch
        {
            0 => "",
            < 30 => Small[rest],
            _ when rest % 10 == 0 => Tens[rest / 10],
            _ => Tens[rest / 10] + " y " + Small[rest % 10],
        };
        // Only the non-empty parts are joined, so 200 gives "doscientos" and 7 gives "siete", with
        // no stray spaces.
        return hundreds.Length == 0 ? tail : tail.Length == 0 ? hundreds : hundreds + " " + tail;
    }
}
