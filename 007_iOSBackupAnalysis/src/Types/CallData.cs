using System;

namespace TS.Foundation.Data.Contact
{
    /// <summary>
    /// One call of the call history.
    /// </summary>
    public class CallInfoWrapper
    {
        public DateTime Date { get; set; }
        public string Number { get; set; }
        /// <summary>Seconds.</summary>
        public long Duration { get; set; }
        public bool IsOutgoing { get; set; }
        /// <summary>The device's own number or account the call went through, where the database has it.</summary>
        public string LocalAddress { get; set; }
        /// <summary>The contact's name paired with Number, when the contacts database was given.</summary>
        public string Name { get; set; }
    }
}
