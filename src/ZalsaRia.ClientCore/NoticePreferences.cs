/*
 * Holds separate voice and screen switches for three event kinds, with voice on and screen off by
 * default. Voice and Screen read one switch by channel name, and Set writes either or both of
 * them. All three map "qr" and "payment_link" to their own pair of switches and treat any other
 * name as a transfer.
 */
namespace ZalsaRia.ClientCore;

/// <summary>Which event <i>kinds</i> are announced aloud and which get a screen notice — separately.</summary>
public sealed class NoticePreferences
{
    public bool VoiceTransfer { get; set; } = true;
    public bool VoiceQr { get; set; } = true;
    public bool VoicePaymentLink { get; set; } = true;

    /// <summary>Screen notices are off unless switched on.</summary>
    public bool ScreenTransfer { get; set; }
    public bool ScreenQr { get; set; }
    public bool ScreenPaymentLink { get; set; }

    /// <summary>A single legacy payment screen-notice setting maps to all three kinds.</summary>
    public static NoticePreferences FromLegacy(bool paymentToastEnabled)
        => new() { ScreenTransfer = paymentToastEnabled, ScreenQr = paymentToastEnabled, ScreenPaymentLink = paymentToastEnabled };

    public bool Voice(string channel) => channel switch
    {
        "qr" => VoiceQr,
        "payment_link" => VoicePaymentLink,
        _ => VoiceTransfer,
    };

    public bool Screen(string channel) => channel switch
    {
        "qr" => ScreenQr,
        "payment_link" => ScreenPaymentLink,
        _ => ScreenTransfer,
    };

    /// <summary>
    /// A null argument leaves that switch as it was, so Set("qr", screen: true) turns on ScreenQr
    /// and keeps VoiceQr unchanged.
    /// </summary>
    public void Set(string channel, bool? voice = null, bool? screen = null)
    {
        switch (channel)
        {
            case "qr":
                VoiceQr = voice ?? VoiceQr;
                ScreenQr = screen ?? ScreenQr;
                break;
            case "payment_link":
                VoicePaymentLink = voice ?? VoicePaymentLink;
                ScreenPaymentLink = screen ?? ScreenPaymentLink;
                break;
            default:
                VoiceTransfer = voice ?? VoiceTransfer;
                ScreenTransfer = screen ?? ScreenTransfer;
                break;
        }
    }
}
