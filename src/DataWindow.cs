using System.Xml.Linq;

namespace FieldsHelper
{
    /// <summary>
    /// A data window definition read from the report database.
    /// </summary>
    public class DataWindow
    {
        private XElement mDefinition = null;

        string mName = "";
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// The data window's definition, parsed.
        /// </summary>
        public XElement Definition
        {
            get { return mDefinition; }
        }

        public DataWindow(string strContents)
        {
            // Parsing here means malformed XML throws XmlException and no DataWindow is made; Name
            // stays empty until set.
            mDefinition = XElement.Parse(strContents);
        }
    }
}
