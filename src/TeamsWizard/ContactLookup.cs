namespace TeamsWizard
{
    /// <summary>
    /// A directory a caller's number is looked up in. The number in front of a pattern in
    /// ContactLookupPatterns is a DatasourceType.
    /// </summary>
    public abstract class ContactLookup
    {
        public enum DatasourceType
        {
            LDAP = 1,
            TelSearchCH = 2,
            KlicktelDE = 3,
            TwixTel = 4,
            ETVInside = 5,
            REST = 6,
            ExternalApp = 7
        }

        /// <summary>
        /// Up to how many trailing digits a source may drop when the full number is not found.
        /// </summary>
        protected int cutDigits = 0;

        public abstract Address Search(string strTelNumber);

        public Address Search(string strTelNumber, int cutDigits)
        {
            this.cutDigits = cutDigits;
            return Search(strTelNumber);
        }
    }
}
