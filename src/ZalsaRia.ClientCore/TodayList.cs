using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.ClientCore;

/// <summary>Today's list: <b>Add</b> trims the in-memory list to its 600-item capacity on every write and
/// removes an entry whose outcome is <i>Earlier</i> once the same event arrives live, while <b>ForDay</b>
/// filters eligible events by date.</summary>
public static class TodayList
{
    public const int Capacity = 600;
    public const int PageSize = 10;

    /// <summary>Newest first; a live event replaces its <i>Earlier</i> twin; the 600-entry capacity is held
    /// on every write.</summary>
    public static void Add(List<HandledEvent> list, HandledEvent e)
    {
        // Duplicate and Rejected rows do not replace an Earlier twin, so the catch-up entry stays
        // visible.
        if (e.Outcome is not (EventOutcome.Duplicate or EventOutcome.Rejected))
            list.RemoveAll(x => x.Outcome == EventOutcome.Earlier && x.Announcement.EventId == e.Announcement.EventId);
        list.Insert(0, e);
        Trim(list);
    }

    /// <summary>The catch-up merge: adds the server's today events that live delivery
    /// missed — as <i>Earlier</i>, without disturbing the live rows, then restores the newest-first
    /// order (returns how many were added).</summary>
    public static int Merge(List<HandledEvent> list, TodaySummary today, DateTimeOffset now)
    {
        // Only counted rows block a server event, so an event seen only as Duplicate or Rejected
        // is still added as Earlier.
        var seen = list.Where(x => x.Outcome is not (EventOutcome.Duplicate or EventOutcome.Rejected))
            .Select(x => x.Announcement.EventId).ToHashSet();
        var added = 0;
        foreach (var e in today.Events)
        {
            // Add returns false for a known id, which also drops repeats within the server list.
            if (!seen.Add(e.EventId)) continue;
            list.Add(new HandledEvent(e, EventOutcome.Earlier, null, now));
            added++;
        }
        if (added == 0) return 0;
        // The sort is stable, so rows with equal ConfirmedAt keep their previous relative order.
        var ordered = list.OrderByDescending(x => x.Announcement.ConfirmedAt).ToList();
        list.Clear();
        list.AddRange(ordered);
        // Trimming after sorting drops the oldest rows, not the ones just appended.
        Trim(list);
        return added;
    }

    public static List<HandledEvent> ForDay(IEnumerable<HandledEvent> list, DateTime day) =>
        list.Where(e => e.Outcome is not (EventOutcome.Duplicate or EventOutcome.Rejected))
            .Where(e => e.Announcement.ConfirmedAt.ToLocalTime().Date == day.Date).ToList();

    /// <summary>A screen's slice with its clamped page: invalid pages fall
    /// back into range, and the first displayed number is the page's own start index.</summary>
    public static (List<T> Items, int Page, int TotalPages, int FirstNumber) Page<T>(
        IReadOnlyList<T> items, int page, int size = PageSize)
    {
        // Ceiling division with at least one page: 0 items give 1 page, and 25 items at size 10
        // give 3.
        var total = Math.Max(1, (items.Count + size - 1) / size);
        page = Math.Clamp(page, 1, total);
        var start = (page - 1) * size;
        // Page 3 at size 10 starts at index 20 and is numbered from 21.
        return (items.Skip(start).Take(size).ToList(), page, total, start + 1);
    }

    private static void Trim(List<HandledEvent> list)
    {
        if (list.Count > Capacity) list.RemoveRange(Capacity, list.Count - Capacity);
    }
}
