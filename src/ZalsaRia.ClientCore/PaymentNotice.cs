using System.Security;

namespace ZalsaRia.ClientCore;

/// <summary>The optional screen notice for a handled payment event.</summary>
public static class PaymentNotice
{
    /// <remarks>Shown only when enabled and the outcome is <c>Announced</c>, <c>Muted</c> or <c>VoiceOff</c>;
    /// every other outcome shows no notice.</remarks>
    public static bool ShouldShow(bool enabled, EventOutcome outcome)
        => enabled && outcome is EventOutcome.Announced or EventOutcome.Muted or EventOutcome.VoiceOff;

    public static string ToastXml(string title, string amount, string launch = "open")
    {
        // The notice always stays silent.
        return $"<toast launch=\"{Escape(launch)}\"><visual><binding template=\"ToastGeneric\"><text>{Escape(title)}</text><text>{Escape(amount)}</text></binding></visual><audio silent=\"true\"/></toast>";
    }

    /// <summary>
    /// Null input becomes an empty string.
    /// </summary>
    private static string Escape(string s) => SecurityElement.Escape(s) ?? "";
}
