/*
 * A SQLite table row logging one flash update's date, wallet id, success flag and status message,
 * keyed by an auto-numbered id.
 */
using SQLite;
using System;

namespace ServiceApp.Core.Model
{
    public class FlashUpdateDetails
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int FlashUpdateId { get; set; }
        public DateTime FlashUpdateDate { get; set; }
        public int FlashWalletId { get; set; }
        public bool Status { get; set; }
        [MaxLength(500)]
        public string StatusMessage { get; set; }
    }
}
