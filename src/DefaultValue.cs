/*
 * HTML-decodes the given text, parses it as XML and keeps the root element in mXML, then looks up
 * DEFAULT_VALUE elements by their DEFAULT_VALUE_KEY attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using System.Xml.XPath;
using System.Web;

namespace FieldsHelper
{
    public class DefaultValue
    {
        private XElement mXML = null;

        public DefaultValue(string encodedXml)
        {
            mXML = XElement.Parse(HttpUtility.HtmlDecode(encodedXml));

            List<XElement> aChildren = new List<XElement>();

            IEnumerable<XElement> queryResults = mXML.Descendants("DEFAULT_VALUE");
            // With no DEFAULT_VALUE elements, DefaultIfEmpty makes the maximum 0; a missing
            // attribute or a non-integer key throws.
            int maxKeyValue = queryResults.Select(x => int.Parse(x.Attribute("DEFAULT_VALUE_KEY").Value)).DefaultIfEmpty().Max();

            for (int i = 0; i < maxKeyValue; ++i)
            {
                // Keys are matched as attribute text, so "01" would not match i = 1.
                XElement temp = mXML.XPathSelectElement(string.Format("//DEFAULT_VALUE[@DEFAULT_VALUE_KEY='{0}']", i));

                if (temp != null)
                {
                    var lhs = temp.Attribute("LHS").Value;
                    var op = temp.Attribute("OPERATOR").Value;
                    var rhs = temp.Attribute("RHS").Value;
                }
            }

            XElement root = mXML.XPathSelectElement(string.Format("//DEFAULT_VALUE[@DEFAULT_VALUE_KEY='{0}']", maxKeyValue));

            ControlMapping rootMapping = new ControlMapping();
            rootMapping.Child = aChildren.ToArray();
        }

    }
}
