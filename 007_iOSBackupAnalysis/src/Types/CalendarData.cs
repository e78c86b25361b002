/*
 * A data holder for one calendar event read from a backup, with its start, end and completion
 * times, an all-day flag, a numeric status and the name of its time zone.
 */
using System;

namespace TS.Foundation.Data.CalendarData
{
    /// <summary>
    /// One calendar event; dates are UTC.
    /// </summary>
    public class CalendarInfoWrapper
    {
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime CompletionDate { get; set; }
        public string TimeZone { get; set; }
        public bool AllDay { get; set; }
        public int Status { get; set; }
        public string Url { get; set; }
    }
}
