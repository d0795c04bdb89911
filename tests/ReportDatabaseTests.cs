/*
 * Runs DWHelper and DBManager against a real database named by FIELDSHELPER_DB. Each test inserts
 * its own rows with keys from 90000 up, through plain Npgsql commands, and then reads them back
 * through the helper. Stored maps are serialized DocumentMaps, and configuration files are
 * GZip-compressed before they are inserted, as the reading side expects. Other rows may already be
 * in the tables, so the assertions only look for the inserted rows and never count every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using FieldsHelper;
using Npgsql;
using Xunit;

namespace FieldsHelper.Tests
{
    /// <summary>
    /// Jobs 1 to 8: the report database (started by db/start.sh, named by FIELDSHELPER_DB), on rows these tests insert
    /// with keys from 90000 on, and remove.
    /// </summary>
    public class ReportDatabaseTests : IDisposable
    {
        /// <summary>
        /// When the variable is missing, the type fails to initialize, and every test here fails
        /// with this message.
        /// </summary>
        private static readonly string mConnectionString = Environment.GetEnvironmentVariable("FIELDSHELPER_DB")
            ?? throw new InvalidOperationException("FIELDSHELPER_DB is not set: start the database with db/start.sh");

        private readonly DWHelper mHelper = new DWHelper(mConnectionString);

        public ReportDatabaseTests()
        {
            // xUnit builds a new instance for each test and disposes it afterwards. Cleaning up
            // here as well removes rows left by a run that stopped before its Dispose.
            Dispose();
        }

        public void Dispose()
        {
            // Auto texts are deleted before the auto text types they point to.
            Execute(@"DELETE FROM report_template WHERE report_template_key >= 90000;
                      DELETE FROM auto_text WHERE auto_text_key >= 90000;
                      DELETE FROM auto_text_type WHERE auto_text_type_key >= 90000;
                      DELETE FROM configuration_file WHERE configuration_file_key >= 90000");
        }

        private static void Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(mConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Values are named p0, p1 and so on in order, so the SQL refers to them as
                    // @p0, @p1.
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private static string MapWithField(string name)
        {
            DocumentMap map = new DocumentMap();
            map.FieldInsert(new UserInputField { Name = name }, true);
            return map.Serialize();
        }

        private static byte[] Compress(string contents)
        {
            using (MemoryStream aMemStream = new MemoryStream())
            {
                // The GZip stream must be disposed before ToArray is called, so that its final
                // block is written. Disposing it also closes the MemoryStream, but ToArray still
                // works on a closed MemoryStream.
                using (GZipStream aZipStream = new GZipStream(aMemStream, CompressionMode.Compress))
                {
                    byte[] data = Encoding.UTF8.GetBytes(contents);
                    aZipStream.Write(data, 0, data.Length);
                }
                return aMemStream.ToArray();
            }
        }

        [Fact]
        public void TemplatesAreListedWithTheirKeysAndTheirMapsRead()
        {
            // The values fill the table's columns by position. The last one is the template's map,
            // holding one field named "Findings".
            Execute("INSERT INTO report_template VALUES (90001, 'Test template', '', 1, @p0)", MapWithField("Findings"));

            Assert.Contains(new KeyValuePair<string, decimal>("Test template", 90001m), mHelper.GetTemplates());
            Assert.Equal("Findings", mHelper.GetTemplate(90001m).Fields.Single().Name);
            // A key with no row gives a map without fields, not null or an exception.
            Assert.Empty(mHelper.GetTemplate(90002m).Fields);
        }

        [Fact]
        public void ActiveAutoTextsAreSplitIntoBodiesAndOthers()
        {
            // The 'Standard Answer' type is added only when the database lacks it. The bodies are
            // tied to that type by name, so they work whether the type was already there or was
            // added by this test.
            Execute(@"INSERT INTO auto_text_type SELECT 90001, 'Standard Answer'
                      WHERE NOT EXISTS (SELECT 1 FROM auto_text_type WHERE name = 'Standard Answer');
                      INSERT INTO auto_text_type VALUES (90002, 'Macro');
                      INSERT INTO auto_text SELECT 90001, 'Test body', '', auto_text_type_key, 'Y', @p0
                      FROM auto_text_type WHERE name = 'Standard Answer';
                      INSERT INTO auto_text SELECT 90002, 'Test inactive body', '', auto_text_type_key, 'N', @p0
                      FROM auto_text_type WHERE name = 'Standard Answer';
                      INSERT INTO auto_text VALUES (90003, 'Test macro', '', 90002, 'Y', @p0)", MapWithField("Impression"));

            List<string> bodies = mHelper.GetAutoTexts(true).Select(a => a.Key).ToList();
            List<string> others = mHelper.GetAutoTexts(false).Select(a => a.Key).ToList();

            Assert.Contains("Test body", bodies);
            Assert.Contains("Test macro", others);
            Assert.DoesNotContain("Test macro", bodies);
            Assert.DoesNotContain("Test body", others);
            // The inactive body, the one flagged 'N', must appear in neither list.
            Assert.DoesNotContain("Test inactive body", bodies.Concat(others));
            Assert.Equal("Impression", mHelper.GetAutoText(90001m).Fields.Single().Name);
            // The inactive auto text can still be read by its key.
            Assert.Empty(mHelper.GetAutoText(90002m).Fields);
        }

        [Fact]
        public void DataWindowsAndDWCsAreReadInTheirNewestVersion()
        {
            // Two versions of the same .dw.xml file are stored, and the .dwc.xml file shares the
            // base name "Test". In the tabs property, \r separates a name from its tab and \n
            // separates the entries.
            Execute(@"INSERT INTO configuration_file VALUES (90001, 'DataWindow.Test.dw.xml', 'DATAWINDOW', 1, @p0);
                      INSERT INTO configuration_file VALUES (90002, 'DataWindow.Test.dw.xml', 'DATAWINDOW', 2, @p1);
                      INSERT INTO configuration_file VALUES (90003, 'DataWindow.Test.dwc.xml', 'DATAWINDOW', 1, @p2)",
                Compress("<Old />"), Compress("<DataWindow><Control /></DataWindow>"),
                Compress("<DWC><Property name=\"DWCTabs\">Findings\rtab1\nImpression\rtab2</Property></DWC>"));

            DataWindow dw = mHelper.GetDW("Test");
            Assert.Equal("Test", dw.Name);
            // Version 2 is the one read, since version 1 holds only <Old />.
            Assert.Equal("DataWindow", dw.Definition.Name.LocalName);
            Assert.Equal(new Dictionary<string, string> { { "Findings", "tab1" }, { "Impression", "tab2" } }, mHelper.GetDWC("Test"));
            Assert.Equal("DataWindow not found: Missing", Assert.Throws<Exception>(() => mHelper.GetDW("Missing")).Message);
            // A missing DWC gives the same plain Exception and message as a missing data window.
            Assert.Equal("DataWindow not found: Missing", Assert.Throws<Exception>(() => mHelper.GetDWC("Missing")).Message);

            DBManager manager = new DBManager(mConnectionString);
            // Only the rows this test inserted are compared, since the tables may hold other
            // configuration files.
            Func<DataTable, IEnumerable<decimal>> testKeys = dt => dt.Rows.Cast<DataRow>()
                .Where(dr => dr["NAME"].ToString().StartsWith("DataWindow.Test.")).Select(dr => (decimal)dr["CONFIGURATION_FILE_KEY"]);
            Assert.Equal(new[] { 90002m }, testKeys(manager.GetDataWindows()));
            // The listings are expected to give only the newest data window version, and the DWC
            // under its own query.
            Assert.Equal(new[] { 90003m }, testKeys(manager.GetDWCs()));
        }

        [Fact]
        public void ConnectionIsReopenedAfterCloseAndAClientFolderCanBeSelected()
        {
            Execute("INSERT INTO report_template VALUES (90001, 'Test template', '', 1, @p0)", MapWithField("Findings"));
            DBManager manager = new DBManager(mConnectionString);
            DWHelper helper = new DWHelper(manager);
            KeyValuePair<string, decimal> template = new KeyValuePair<string, decimal>("Test template", 90001m);

            Assert.Contains(template, helper.GetTemplates());
            // The connection is taken out before it is closed, so that its state can be checked
            // afterwards.
            Oracle.DataAccess.Client.OracleConnection connection = manager.getDBConnection();
            manager.CloseConnection();
            Assert.Equal(ConnectionState.Closed, connection.State);
            // The next read on the same helper must open the connection again by itself.
            Assert.Contains(template, helper.GetTemplates());
            // A helper given a client folder as its second argument must read the same rows.
            Assert.Contains(template, new DWHelper(mConnectionString, Path.GetTempPath()).GetTemplates());
        }
    }
}
