/*
 * Fixed lowercase channel strings, where Transfer is TransferAnnouncement's default Channel.
 */
namespace ZalsaRia.Contracts.Delivery;

public static class PaymentChannels
{
    public const string Transfer = "transfer";
    public const string Qr = "qr";
    public const string PaymentLink = "payment_link";
}
