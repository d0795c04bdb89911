/*
 * Checks that MoreMapping splits its string into MappingRows and that DefaultValue accepts
 * default-value XML given in HTML-encoded form.
 */
using System.Linq;
using System.Web;

using FieldsHelper;
using Xunit;

namespace FieldsHelper.Tests
{
    /// <summary>
    /// Jobs 14 and 15: more-mapping strings and default-value definitions.
    /// </summary>
    public class MappingTests
    {
        [Fact]
        public void MoreMappingParsesEachMappingIntoItsFiveParts()
        {
            // Commas separate the mappings and dots separate each mapping's five parts, which are
            // read in the order data set, table, field, filter field and filter value.
            MappingRow[] rows = new MoreMapping("Exam.Heart.Size.Side.Left,Exam.Lung.Volume.Side.Right").Mappings;

            Assert.Equal(new[] { "Exam|Heart|Size|Side|Left", "Exam|Lung|Volume|Side|Right" },
                rows.Select(r => string.Join("|", r.DataSet, r.DataTable, r.DataField, r.FilterField, r.FilterValue)));
        }

        [Fact]
        public void DefaultValueIsReadFromEncodedXml()
        {
            string xml = "<DEFAULT_VALUES>"
                + "<DEFAULT_VALUE DEFAULT_VALUE_KEY=\"0\" LHS=\"Side\" OPERATOR=\"=\" RHS=\"Left\" />"
                + "<DEFAULT_VALUE DEFAULT_VALUE_KEY=\"1\" LHS=\"Size\" OPERATOR=\"&lt;\" RHS=\"5\" />"
                + "<DEFAULT_VALUE DEFAULT_VALUE_KEY=\"2\" LHS=\"Side\" OPERATOR=\"&lt;&gt;\" RHS=\"Right\" />"
                + "</DEFAULT_VALUES>";

            // Only construction is tested: it must not throw on encoded XML whose operators are
            // themselves escaped, nor on an empty DEFAULT_VALUES element.
            new DefaultValue(HttpUtility.HtmlEncode(xml));
            new DefaultValue(HttpUtility.HtmlEncode("<DEFAULT_VALUES />"));
        }
    }
}
