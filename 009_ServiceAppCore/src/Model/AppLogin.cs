/*
 * A SQLite table row holding one login's name, last login time, token and last error, keyed by an
 * auto-numbered id.
 */
using SQLite;
using System;

namespace ServiceApp.Core.Model
{
    public class AppLogin
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int AppLoginId { get; set; }

        [MaxLength(500)]
        public string AppLoginName { get; set; }

        public DateTime LastLoggedDate { get; set; }

        [MaxLength(100)]
        public string TokenId { get; set; }

        /// <summary>
        /// Failed attempts are stored as text of at most 45 characters, not as a number.
        /// </summary>
        [MaxLength(45)]
        public string FailedAttempts { get; set; }

        [MaxLength(1000)]
        public string LastError { get; set; }

        public DateTime LastErrorDate { get; set; }

        [MaxLength(2000)]
        public string Remarks { get; set; }
    }
}
