using System;

namespace TS.Foundation.Data.VoiceMail
{
    /// <summary>
    /// One voicemail.
    /// </summary>
    public class VoiceMailInfoWrapper
    {
        public DateTime Date { get; set; }
        /// <summary>Seconds.</summary>
        public long Duration { get; set; }
        public string Sender { get; set; }
        /// <summary>The sender's contact name, when the contacts database was given.</summary>
        public string Name { get; set; }
        /// <summary>Where the backup stores the audio file, or null when it is not there.</summary>
        public string Path { get; set; }
    }
}
