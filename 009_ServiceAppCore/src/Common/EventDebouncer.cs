namespace ServiceApp.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Debounced event.
    /// </summary>
    public struct DebouncedEvent
    {
        public DateTime LastBounce;

        public string Identifier;
    }

    /// <summary>
    /// Event debouncer.
    /// </summary>
    public static class EventDebouncer
    {
        /// <summary>
        /// The event list is shared, static and unsynchronised, so concurrent callers can race on
        /// it.
        /// </summary>
        public static List<DebouncedEvent> EventList
        {
            get => eventList;
            set => eventList = value;
        }

        static List<DebouncedEvent> eventList = new List<DebouncedEvent>();

        /// <summary>
        /// Checks for events issued pulse within timeout.
        /// </summary>
        /// <returns>The bounce.</returns>
        /// <param name="id">Identifier.</param>
        public static bool ShouldBounce(string id)
        {
            // Entries older than 500 ms are dropped first. ShouldBounce returns true the first
            // time an id is seen within that window and false for repeats.
            ClearEventList();
            if (EventList.Any(x => x.Identifier.Equals(id)))
            {
                return false;
            }

            // The timestamp is not refreshed on a repeat. Events repeating every 400 ms are
            // allowed through about every 500 ms.
            EventList.Add(new DebouncedEvent { Identifier = id, LastBounce = DateTime.Now });
            return true;
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        static void ClearEventList()
        {
            EventList.RemoveAll(x => (DateTime.Now - x.LastBounce).TotalMilliseconds > 500);
        }
    }
}
