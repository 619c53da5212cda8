using System;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    /// <summary>
    /// An error reported by a machine, optionally with time, component and parameters.
    /// </summary>
    public class ErrorNumberEntry
    {
        public string ErrorNumber { get; set; }

        /// <summary>
        /// Error time on the machine
        /// </summary>
        public DateTime? Time { get; set; }
        /// <summary>
        /// Component, e.g. HEALTH
        /// </summary>
        public string Component { get; set; }
        /// <summary>
        /// List of additional informations the machine added, e.g. ['M4', 'BEARING', 'LASER']
        /// </summary>
        public ICollection<string> Parameters { get; set; }

        public ErrorNumberEntry()
        {
        }

        public ErrorNumberEntry(string errorNumber)
        {
            ErrorNumber = errorNumber;
        }

        public ErrorNumberEntry(string errorNumber, DateTime? time, string component, ICollection<string> parameters) : this(errorNumber)
        {
            Time = time;
            Component = component;
            // An empty parameter list is stored as null, so Parameters is either null or
            // non-empty.
            if (parameters != null && parameters.Count > 0)
            {
                Parameters = parameters;
            }
        }
    }
}
