/*
 * Bundles one month's appointments with that month's date; being a List, it can be bound directly
 * as a grouped list section.
 */
using System;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    public class CalendarMonth: List<Appointment>
    {
        public DateTime DateTime { get; }

        /// <summary>
        /// Full month name and four-digit year in the current culture.
        /// </summary>
        public string Title => DateTime.ToString("MMMM yyyy");

        /// <summary>
        /// The base List constructor copies the appointments, and throws if the sequence is null.
        /// </summary>
        public CalendarMonth(DateTime dateTime, IEnumerable<Appointment> appointments) : base(appointments)
        {
            DateTime = dateTime;
        }
    }
}
