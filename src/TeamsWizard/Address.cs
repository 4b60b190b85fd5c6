namespace TeamsWizard
{
    /// <summary>
    /// A caller as a contact lookup found it; IsFound is false when no source knew the number.
    /// ContactLookupExternalApp reads it from JSON, so the property names are part of that format.
    /// </summary>
    public class Address
    {
        public enum AddressType
        {
            Person,
            Organization
        }

        public string SearchString { get; set; }
        public bool IsFound { get; set; }
        public string DataSource { get; set; }
        public AddressType Type { get; set; }
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Name { get; set; }
        public string Organisation { get; set; }
        public string AddressLine1 { get; set; }
        public string ZIP { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string TelephoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string EMail { get; set; }
        public bool NoPromo { get; set; }
        /// <summary>
        /// Number of trailing digits dropped before the number was found; 0 is an exact match.
        /// </summary>
        public int Quality { get; set; }
    }
}
