using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.ClientCore;

/// <summary>What the client shows about the purchase plan.</summary>
public static class PlanView
{
    /// <remarks>A plan ending within this many days needs attention.</remarks>
    public const int SoonDays = 5;

    /// <summary>Whether the plan is shown at all: not without a plan, and not a lapsed plan while the
    /// connection already reports that a subscription is required.</summary>
    public static bool Show(PlanStatus? plan, ConnectionState state)
        => plan is not null
        && (plan.Kind != PlanKind.Expired || state != ConnectionState.SubscriptionRequired);

    /// <summary>Whole days left until <paramref name="until"/> on <paramref name="today"/>, never negative —
    /// "ends today" is 0 days.</summary>
    public static int DaysLeft(DateTimeOffset until, DateTime today)
        => Math.Max(0, (until.ToLocalTime().Date - today.Date).Days);

    /// <summary>
    /// Free and Expired always need attention. A Trial needs it only when unsubscribed and with a
    /// known end within SoonDays: 5 days left does, 6 does not. Any other kind never does.
    /// </summary>
    public static bool NeedsAttention(PlanStatus plan, DateTime today) => plan.Kind switch
    {
        PlanKind.Free => true,
        PlanKind.Expired => true,
        PlanKind.Trial => !plan.Subscribed && plan.Until is { } until && DaysLeft(until, today) <= SoonDays,
        _ => false,
    };

}
