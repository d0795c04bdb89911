using System.Xml.Linq;

namespace FieldsHelper
{
    /// <summary>
    /// A control's mapping, holding its child elements.
    /// </summary>
    public class ControlMapping
    {
        /// <summary>
        /// Null until assigned; check before enumerating.
        /// </summary>
        public XElement[] Child = null;
    }
}
