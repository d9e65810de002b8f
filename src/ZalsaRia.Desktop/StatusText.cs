using System;
using System.Globalization;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.Desktop;

/// <summary>What the home banner looks like in its current state. Pure data, so it is easy to test
/// and to theme; the treatment (colour, icon, optional button) lives in XAML.</summary>
public sealed record StatusBannerModel(BannerTone Tone, BannerGlyph Glyph, string Title, string Text,
    BannerAction Action = BannerAction.None, string? ActionText = null)
{
    public bool HasAction => ActionText != null;
}

/// <summary>Maps the connection state to what the user is shown. Kept free of widgets so it runs in plain unit tests.</summary>
public static class StatusText
{
    public static StatusBannerModel Banner(UiStrings t, ConnectionState s, bool hasVoice, bool muted, string? account = null)
    {
        var fallback = t.Banners.TryGetValue(s, out var b) ? b : (t.StateLabel(s), t.StateDetail(s));

        return s switch
        {
            ConnectionState.Reconnecting or ConnectionState.Connecting
                => new(BannerTone.Warn, BannerGlyph.Sync, fallback.Item1, fallback.Item2),
            // The reconnect panel is the only path back from these; without the button the user is stuck.
            ConnectionState.AuthorizationRequired or ConnectionState.SubscriptionRequired
                => new(BannerTone.Warn, BannerGlyph.Lock, fallback.Item1, fallback.Item2, BannerAction.OpenPanel, t.OpenPanel),
            // Mute is a local switch, so Restart cannot clear it; the warning must offer its own way out.
            ConnectionState.Connected when hasVoice && muted
                => new(BannerTone.Warn, BannerGlyph.Mute, t.MutedTitle, t.MutedText, BannerAction.Unmute, t.Unmute),
            // The voice is a checkbox in Configurar voces; without this button the only remaining action is to give up and quit.
            ConnectionState.Connected when !hasVoice
                => new(BannerTone.Warn, BannerGlyph.Voice, t.NoVoiceTitle, t.NoVoiceText, BannerAction.OpenSpeechSettings, t.OpenSettings),
            // The account is the one cue left when a shouted amount is hard to tell apart.
            ConnectionState.Connected => new(BannerTone.Ok, BannerGlyph.Voice, t.Listening,
                ShownAccount(account) is { } who ? $"{t.MpConnected} · {who}" : t.MpConnected),
            ConnectionState.Disconnected => new(BannerTone.Error, BannerGlyph.Unplugged, fallback.Item1, fallback.Item2, BannerAction.RetryNow, t.Retry),
            _ => new(BannerTone.Warn, BannerGlyph.Alert, fallback.Item1, fallback.Item2),
        };
    }

    /// <summary>The linked account as the home banner should read it.
    /// Null when the bag did not carry one or it is one of the synthetic "Mercado Pago" /
    /// "cuenta desconocida" defaults, so the banner falls back to its account-less line.</summary>
    public static string? ShownAccount(string? account)
    {
        if (string.IsNullOrWhiteSpace(account)) return null;

        var name = account.Trim();
        return name.Equals("Mercado Pago", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("cuenta desconocida", System.StringComparison.OrdinalIgnoreCase) ? null : name;
    }
}

/// <summary>What the plan shows: the card in Plan y facturacion and the banner above the home screen.
/// Tone picks the treatment (colour, icon). A free account is not a warning, so it uses the ok treatment.</summary>
public sealed record PlanCardModel(BannerTone Tone, string Title, string Detail, string ActionText);

/// <summary>Maps the authoritative plan to the one line the user reads. Pure so the states can be
/// pinned down without a window open.</summary>
public static class PlanText
{
    private static readonly CultureInfo EsAr = CultureInfo.GetCultureInfo("es-AR");

    public static PlanCardModel? Card(UiStrings t, PlanStatus plan, ConnectionState state,
        DateTime today)
    {
        if (!PlanView.Show(plan, state)) return null;

        var attention = PlanView.NeedsAttention(plan, today);

        return plan.Kind switch
        {
            PlanKind.Trial => new(attention ? BannerTone.Warn : BannerTone.Ok,
                t.PlanTrial, $"{(plan.Until is { } left ? t.PlanDaysLeft(PlanView.DaysLeft(left, today)) : "")}{(plan.Subscribed ? $" · {t.PlanAutoPay}" : "")}",
                plan.Subscribed ? t.PlanView : t.PlanActivate),
            PlanKind.Paid => new(BannerTone.Ok, t.PlanPaid,
                Discount(plan.Until is { } paidUntil ? string.Format(t.PlanPaidUntil, Day(paidUntil)) : "", plan, t),
                t.PlanView),
            PlanKind.Grace => new(BannerTone.Warn, t.PlanGrace,
                plan.Until is { } graceUntil ? string.Format(t.PlanGraceUntil, Day(graceUntil)) : "",
                t.PlanPay),
            PlanKind.Free => new(BannerTone.Ok, t.PlanFree, t.PlanFreeText, t.PlanView),
            _ => new(BannerTone.Error, t.PlanExpired, t.PlanExpiredText, t.PlanPay),
        };
    }

    internal static string Day(DateTimeOffset d) => d.ToLocalTime().ToString("dd/MM", EsAr);

    private static string Discount(string text, PlanStatus plan, UiStrings t)
        => plan.DiscountPercent <= 0 || plan.DiscountPercent >= 100
            ? text
            : text + " · " + string.Format(t.PlanDiscount, plan.DiscountPercent);
}
