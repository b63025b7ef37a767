/*
 * Formats a comment's creation time for display. Anything more than 365 days old shows the full
 * date with the year, and one day or more shows day and month. Under a day it shows whole hours,
 * then whole minutes, then "Just now". " (edited)" is added when an edit time exists and is not
 * exactly equal to the creation time.
 */
using System;
using QualeZo.Models;

namespace QualeZo.Extensions
{
    public static class CommentSnipExtension
    {
        /// <summary>
        /// Get DateTimeString in a format short DateTime, then format with either full date or "x time ago" depending on days passed.
        /// </summary>
        public static string GetDateTimeString(this CommentSnip snip)
        {
            var now = DateTimeOffset.Now;

            var dateDiff = now - snip.CreationTime;

            string dateEditedIndication = snip.LastEditTime != null && !snip.CreationTime.EqualsExact(snip.LastEditTime.Value) ? " (edited)" : string.Empty;

            if (dateDiff.Days > 365)
            {
                return snip.CreationTime.ToString("dd/MM/yyyy, HH:mm") + dateEditedIndication;
            }

            if (dateDiff.Days >= 1)
            {
                return snip.CreationTime.ToString("dd/MM, HH:mm") + dateEditedIndication;
            }

            // Only whole hours count, so 90 minutes gives "1 hour ago" and 59 minutes falls
            // through to the minute branch.
            if (dateDiff.Hours >= 1)
            {
                string plural = dateDiff.Hours == 1 ? "" : "s";
                return $"{dateDiff.Hours} hour{plural} ago" + dateEditedIndication;
            }

            if (dateDiff.Minutes != 0)
            {
                string plural = dateDiff.Minutes == 1 ? "" : "s";
                return $"{dateDiff.Minutes} minute{plural} ago" + dateEditedIndication;
            }

            return "Just now" + dateEditedIndication;
        }
    }
}
