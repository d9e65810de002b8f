using System.Text;

namespace ZalsaRia.Speech;

/// <summary>
/// Turns a decimal amount into Mandarin, for reading the pesos figure aloud.
/// </summary>
/// <remarks>
/// Centavos, when read, follow the pesos as "N 分".
/// </remarks>
public static class ChineseAmountVerbalizer
{
    public const string Currency = "比索";
    public const string Cent = "分";
    private const string Digits = "零一二三四五六七八九";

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
        // Zero cents are never read, even in Spoken mode.
        var announceCents = options.Cents == CentsMode.Spoken && cents > 0;

        // Cents alone drop the currency: 0.50 gives 五十分.
        if (pesos == 0 && announceCents)
            return Number(cents) + Cent;

        // Zero pesos with no cents read 零比索.
        var sb = new StringBuilder(Number(pesos)).Append(Currency);
        if (announceCents) sb.Append(Number(cents)).Append(Cent);
        return sb.ToString();
    }

    /// <summary>
    /// 10005 gives segments (0, 1, 5) → 一万零五. 100000005 gives (1, 0, 5): the empty 万 segment sets
    /// gap → 一亿零五.
    /// </summary>
    public static string Number(long n)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(n);
        if (n == 0) return "零";

        // Segments of up to four digits under 亿, 万 and the units.
        var segments = new (long High, string Unit)[]
        {
            (n / 100_000_000, "亿"),
            ((n / 10_000) % 10_000, "万"),
            (n % 10_000, "")
        };

        var sb = new StringBuilder();
        var started = false;  // a higher segment was emitted
        var gap = false;      // …and then skipped over at least one empty segment
        foreach (var (high, unit) in segments)
        {
            var value = (int)high;
            if (value == 0)
            {
                if (started) gap = true;
                continue;
            }
            // 一万零五, not 一万五: 零 bridges a skipped segment or a
            // group under a thousand.
            var bridge = started && (gap || value < 1000);
            if (bridge) sb.Append('零');
            // 两 applies only to a segment that is exactly 2 and carries a unit (两万, 两亿); a units
            // segment of 2 reads 二. Only the first group drops the 一 before 十: 10012 gives 一万零一十二.
            sb.Append(unit.Length > 0 && value == 2 ? "两" : Group(value, leading: !started)).Append(unit);
            started = true;
            gap = false;
        }
        return sb.ToString();
    }

    /// <summary>1..9999 in positional form. A leading 一 before 十 is dropped.</summary>
    private static string Group(int n, bool leading)
    {
        int[] d = { n / 1000, n / 100 % 10, n / 10 % 10, n % 10 };
        var places = new[] { "千", "百", "十", "" };
        var sb = new StringBuilder();
        bool any = false, zeroPending = false;
        for (int i = 0; i < 4; i++)
        {
            int v = d[i];
            // A run of inner zeros gives one 零 and trailing zeros give none: 1005 gives 一千零五, 1200
            // gives 一千二百.
            if (v == 0) { if (any) zeroPending = true; continue; }
            if (zeroPending) { sb.Append('零'); zeroPending = false; }
            // 两千 rather than 二千.
            if (v == 2 && i == 0) sb.Append('两');
            // 十二, not 一十二, when the tens lead the number; after a
            // higher digit the 一 stays (一千零一十五).
            else if (!(v == 1 && i == 2 && !any && leading)) sb.Append(Digits[v]);
            sb.Append(places[i]);
            any = true;
        }
        return sb.ToString();
    }
}
