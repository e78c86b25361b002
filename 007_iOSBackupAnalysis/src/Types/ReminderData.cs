using System;

namespace TS.Foundation.Data
{
    /// <summary>
    /// One reminder and the list it is in; dates are UTC.
    /// </summary>
    public class ReminderInfoWrapper
    {
        public string Title { get; set; }
        public string ListName { get; set; }
        public string Notes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime CompletionDate { get; set; }
        public bool Completed { get; set; }
    }
}
