using System;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace TeamsWizard
{
    /// <summary>
    /// Interaction logic for AboutForm.xaml
    /// </summary>
    public partial class AboutForm : Window
    {
        // Constants
        #region Constants
        /// <summary>
        /// Defines the title property name
        /// </summary>
        private const string propertyNameTitle = "Title";

        /// <summary>
        /// Defines the description property name
        /// </summary>
        private const string propertyNameDescription = "Description";

        /// <summary>
        /// Defines the product property name
        /// </summary>
        private const string propertyNameProduct = "Product";

        /// <summary>
        /// Defines the copyright property name.
        /// </summary>
        private const string propertyNameCopyright = "Copyright";

        /// <summary>
        /// Defines the company property name.
        /// </summary>
        private const string propertyNameCompany = "Company";

        /// <summary>
        /// Defines the application root xpath.
        /// </summary>
        /// <remarks>All other xpaths are based upon this.</remarks>
        private const string xPathRoot = "ApplicationInfo/";

        /// <summary>
        /// Defines the xpath of the title.
        /// </summary>
        private const string xPathTitle = xPathRoot + "Title";

        /// <summary>
        /// Defines the xpath of the version.
        /// </summary>
        private const string xPathVersion = xPathRoot + "Version";

        /// <summary>
        /// Defines the xpath of the description.
        /// </summary>
        private const string xPathDescription = xPathRoot + "Description";

        /// <summary>
        /// Defines the xpath of the product.
        /// </summary>
        private const string xPathProduct = xPathRoot + "Product";

        /// <summary>
        /// Defines the xpath of the copyright.
        /// </summary>
        private const string xPathCopyright = xPathRoot + "Copyright";

        /// <summary>
        /// Defines the xpath of the company.
        /// </summary>
        private const string xPathCompany = xPathRoot + "Company";

        /// <summary>
        /// Defines the xpath of the link.
        /// </summary>
        private const string xPathLink = xPathRoot + "Link";

        /// <summary>
        /// Defines the xpath of the link uri.
        /// </summary>
        private const string xPathLinkUri = xPathRoot + "Link/@Uri";
        #endregion

        // Initialization
        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutForm"/> class.
        /// </summary>
        protected AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutForm"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="Window"/>.</param>
        public AboutForm(Window parent)
            : this()
        {
            this.Owner = parent;
        }
        #endregion

        // Event-Delegates
        #region hyperlink_RequestNavigate
        /// <summary>
        /// Handles the RequestNavigate event of the hyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                // AbsoluteUri throws for a relative URI; the link comes from the resource XML,
                // where the Uri attribute is empty, so the OriginalString check blocks this path
                // when nothing is set.
                string navigateUri = e.Uri.AbsoluteUri;
                Process.Start(new ProcessStartInfo(navigateUri));
                e.Handled = true;
            }
        }

        #endregion

        // Properties
        #region ProductTitle
        /// <summary>
        /// Gets the product title.
        /// </summary>
        /// <remarks>If no assembly attribute is set, the value is read from the resource xml file.</remarks>
        public string ProductTitle
        {
            get
            {
                string title = CalculatePropertyValue<AssemblyTitleAttribute>(AboutForm.propertyNameTitle, AboutForm.xPathTitle);

                if (string.IsNullOrEmpty(title))
                {
                    // CodeBase is a file URI; only the file name without extension is kept, such
                    // as "TeamsWizard".
                    title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }

                return title;
            }
        }

        public string Version
        {
            get
            {
                string version = string.Empty;
                // The assembly version is normally present, so the resource fallback rarely runs.
                // The bitness is added from the pointer size: 4 bytes gives "32 Bit" and 8 gives
                // "64 Bit".
                System.Version v = Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null)
                {
                    version = v.ToString();
                }
                else
                {
                    version = this.GetLogicalResourceString(xPathVersion);
                }
                version = version + " " + IntPtr.Size*8 + " Bit";

                return version;
            }
        }

        #endregion

        #region Description
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <remarks>If no assembly attribute is set, the value is read from the resource xml file.</remarks>
        public string Description
        {
            // Creates a new Configuration on every read, so licence state is evaluated freshly
            // each time the binding asks for it.
            get
            {
                string description = string.Empty;
                Configuration config = new Configuration();
                if (config.IsLicensed())
                {
                    description = description + "License key " + config.LicenseKey.Value + " is valid for following SIP domains:";
                    foreach (string curDomain in config.SIPDomains.Value)
                    {
                        description = description + "\r\n- " + curDomain;
                    }
                }
                else
                {
                    description = description + "--- UNLICENSED ---";
                }
                description = description + "\r\n\r\n";
                description = description + this.CalculatePropertyValue<AssemblyDescriptionAttribute>(AboutForm.propertyNameDescription, AboutForm.xPathDescription);

                return description;
            }
        }
        #endregion

        #region Product
        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <remarks>If no assembly attribute is set, the value is read from the resource xml file.</remarks>
        public string Product
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyProductAttribute>(AboutForm.propertyNameProduct, AboutForm.xPathProduct);
            }
        }
        #endregion

        #region Copyright
        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <remarks>If no assembly attribute is set, the value is read from the resource xml file.</remarks>
        public string Copyright
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyCopyrightAttribute>(AboutForm.propertyNameCopyright, AboutForm.xPathCopyright);
            }
        }
        #endregion

        #region Company
        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <remarks>If no assembly attribute is set, the value is read from the resource xml file.</remarks>
        public string Company
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyCompanyAttribute>(AboutForm.propertyNameCompany, AboutForm.xPathCompany);
            }
        }
        #endregion

        #region LinkText
        /// <summary>
        /// Gets the link text.
        /// </summary>
        public string LinkText
        {
            get
            {
                return this.GetLogicalResourceString(xPathLink);
            }
        }
        #endregion

        #region LinkUri
        /// <summary>
        /// Gets the link URI.
        /// </summary>
        public string LinkUri
        {
            get
            {
                return this.GetLogicalResourceString(xPathLinkUri);
            }
        }
        #endregion

        // Handling specific to the about control
        #region CalculatePropertyValue
        /// <summary>
        /// Calculates the property value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="xpathQuery">The xpath query.</param>
        /// <returns></returns>
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string propertyValue = string.Empty;
            object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (customAttributes.Length > 0)
            {
                // Only the first attribute of type T is used; the named property is read by
                // reflection, so propertyName must match the attribute's public property exactly.
                T attribute = (T)customAttributes[0];
                PropertyInfo pInfo = attribute.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (pInfo != null)
                {
                    propertyValue = pInfo.GetValue(customAttributes[0], null) as string;
                }
            }
            // A null result from the 'as string' cast does not equal string.Empty, so no fallback
            // happens and null is returned; only an empty string falls back to the resource XML.
            if (propertyValue == string.Empty)
            {
                // No attributes applied
                propertyValue = this.GetLogicalResourceString(xpathQuery);
            }

            return propertyValue;
        }

        private XmlDocument xmlDoc = null;
        #endregion

        #region ResourceXmlDocument
        /// <summary>
        /// Gets the resource xml document.
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                // Cached after the first successful lookup; while the provider is missing, it is
                // looked up again on every call.
                if (xmlDoc == null)
                {
                    XmlDataProvider xmlProvider = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xmlProvider != null)
                    {
                        this.xmlDoc = xmlProvider.Document;
                    }
                }
                return xmlDoc;
            }
        }
        #endregion

        #region GetLogicalResourceString
        /// <summary>
        /// Gets the logical resource string.
        /// </summary>
        /// <param name="xpathQuery">The xpath query.</param>
        /// <returns></returns>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string res = string.Empty;
            XmlDocument doc = this.ResourceXmlDocument;
            if (doc != null)
            {
                XmlNode node = doc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // XPath results ending in "@Uri" select attributes, whose text is in Value;
                    // elements use InnerText.
                    if (node is XmlAttribute)
                    {
                        res = node.Value;
                    }
                    else
                    {
                        res = node.InnerText;
                    }
                }
            }
            return res;
        }
        #endregion
    }
}
