/*
 * A DateRangeCollection that raises RangesChanged after each mutation hook: appending, adding a
 * collection, removing, replacing and clearing. Every override calls the base method first, so
 * handlers see the updated contents. Subscriptions use the same CompareExchange retry loop as
 * other lock-free events, so adding and removing handlers from several threads does not lose any.
 */
using System;
using System.Threading;

internal class NotifyingDateRangeList : DateRangeCollection
{
    private EventHandler _rangesChanged;

    internal NotifyingDateRangeList()
    {
    }

    protected override void AppendRange(DateTime start, DateTime end)
    {
        base.AppendRange(start, end);
        this.OnRangesChanged(EventArgs.Empty);
    }

    protected override void AddItems(DateRangeCollection items)
    {
        base.AddItems(items);
        this.OnRangesChanged(EventArgs.Empty);
    }

    /// <summary>
    /// The event is raised even when the base removal returns false and nothing changed.
    /// </summary>
    protected override bool RemoveRange(DateTime start, DateTime end)
    {
        bool removed = base.RemoveRange(start, end);
        this.OnRangesChanged(EventArgs.Empty);
        return removed;
    }

    protected override void ReplaceAt(int index, DateTime date)
    {
        base.ReplaceAt(index, date);
        this.OnRangesChanged(EventArgs.Empty);
    }

    protected override void ClearItems()
    {
        base.ClearItems();
        this.OnRangesChanged(EventArgs.Empty);
    }

    /// <summary>
    /// The sender is the list itself; a subclass can override this to change or suppress
    /// notifications.
    /// </summary>
    internal virtual void OnRangesChanged(EventArgs e)
    {
        if (this._rangesChanged == null)
            return;
        this._rangesChanged((object) this, e);
    }

    public event EventHandler RangesChanged
    {
        add
        {
            EventHandler eventHandler = this._rangesChanged;
            EventHandler previous;
            do
            {
                previous = eventHandler;
                EventHandler updated = (EventHandler) Delegate.Combine((Delegate) previous, (Delegate) value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._rangesChanged, updated, previous);
            }
            while (eventHandler != previous);
        }
        remove
        {
            EventHandler eventHandler = this._rangesChanged;
            EventHandler previous;
            do
            {
                previous = eventHandler;
                EventHandler updated = (EventHandler) Delegate.Remove((Delegate) previous, (Delegate) value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._rangesChanged, updated, previous);
            }
            while (eventHandler != previous);
        }
    }
}
