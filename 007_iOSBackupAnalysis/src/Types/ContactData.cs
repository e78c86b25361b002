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
