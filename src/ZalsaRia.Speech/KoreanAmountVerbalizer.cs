/*
 * Verbalize splits the amount through AmountRules, reads the whole pesos with Number, adds the
 * cents digit by digit after 점 when they are spoken, and ends with the currency word. Number cuts
 * the count into an 억 group, a 만 group and a remainder below 10000. Each group is read by Group,
 * and the groups are joined with spaces. TryVerbalize first checks IsSpeakable, so it returns
 * false instead of throwing.
 */
using System.Text;

namespace ZalsaRia.Speech;

/// <summary>
/// Turns a peso amount into Korean words with Sino-Korean numerals,
/// grouped by 억 and 만:
///
///   18750 → 만 팔천칠백오십 페소
///   21    → 이십일 페소
///   1     → 일 페소
///
/// Cents.Spoken reads the cents after 점; Cents.Dropped leaves them out.
/// </summary>
public static class KoreanAmountVerbalizer
{
    public const string Currency = "페소";

    private static readonly string[] Digits = ["영", "일", "이", "삼", "사", "오", "육", "칠", "팔", "구"];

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

        var (whole, cents) = AmountRules.Split(amount);
        var sb = new StringBuilder(Number(whole));

        if (options.Cents == CentsMode.Spoken && cents > 0)
        {
            // Cents are read as two digits with a trailing zero dropped. For 5 cents, 5/10 = 0
            // gives 영 and 5%10 = 5 gives 오, so it reads "점 영오". For 50 cents it reads "점 오".
            sb.Append(" 점 ").Append(Digits[cents / 10]);
            if (cents % 10 != 0) sb.Append(Digits[cents % 10]);
        }

        return sb.Append(' ').Append(Currency).ToString();
    }

    /// <summary>Sino-Korean count; zero is 영.</summary>
    public static string Number(long n)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(n);
        if (n == 0) return Digits[0];

        var parts = new List<string>(3);
        // For 18750, eok = 0, man = 1 and rest = 8750, which gives "만 팔천칠백오십".
        var eok = (int)(n / 100_000_000);
        var man = (int)((n / 10_000) % 10_000);
        var rest = (int)(n % 10_000);

        if (eok > 0) parts.Add(Group(eok) + "억");
        if (man > 0) parts.Add((man == 1 ? string.Empty : Group(man)) + "만"); // 만, never 일만
        if (rest > 0) parts.Add(Group(rest));

        return string.Join(' ', parts);
    }

    private static string Group(int n) // 1..9999
    {
        var digits = new[] { n / 1000, (n / 100) % 10, (n / 10) % 10, n % 10 };
        var units = new[] { "천", "백", "십", "" };
        var sb = new StringBuilder();
        for (var i = 0; i < 4; i++)
        {
            if (digits[i] == 0) continue;
            // A digit 1 is left out before 천, 백 and 십 but kept in the units place, so 1011 reads
            // "천십일".
            if (digits[i] != 1 || i == 3) sb.Append(Digits[digits[i]]);
            sb.Append(units[i]);
        }
        return sb.ToString();
    }
}
