using System.Collections.Generic;

namespace TS.Foundation.Data.Contact
{
    /// <summary>
    /// A contact; the customized backup stores a list of them in Contacts/Contacts.xml.
    /// </summary>
    public class ContactInfoWrapper
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<PhoneNumberInfoWrapper> PhoneNumbers { get; set; }
        public List<EmailInfoWrapper> Emails { get; set; }
        public string MiddleName { get; set; }
        public string Organization { get; set; }
        public string Note { get; set; }
        /// <summary>The contact's thumbnail image bytes, or null.</summary>
        public byte[] Thumbnail { get; set; }
    }

    public class PhoneNumberInfoWrapper
    {
        public string Number { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
    }

    public class EmailInfoWrapper
    {
        public string Email { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
    }
}
