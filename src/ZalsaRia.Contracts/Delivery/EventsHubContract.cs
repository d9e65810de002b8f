/*
 * Holds string constants shared by both sides of an events hub: its route path and its message
 * names.
 */
namespace ZalsaRia.Contracts.Delivery;

public static class EventsHubContract
{
    public const string Path = "/hubs/events";

    /// <summary>
    /// nameof yields the identifier's own text, so each value equals its constant's name and
    /// matches the IEventsClient method names exactly.
    /// </summary>
    public const string TransferConfirmed = nameof(TransferConfirmed);
    public const string AccountStatusChanged = nameof(AccountStatusChanged);

    public const string Resume = nameof(Resume);
    public const string Ack = nameof(Ack);
    public const string GetDeviceInfo = nameof(GetDeviceInfo);
    public const string GetToday = nameof(GetToday);
    public const string GetPlan = nameof(GetPlan);
}
