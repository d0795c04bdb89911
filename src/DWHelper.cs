/*
 * Turns DBManager query results into application objects: compressed CONTENTS blobs become a
 * DataWindow or a tab dictionary, and template or auto-text rows become name/key lists or
 * deserialized DocumentMap instances. Both constructors leave a DBManager in mDbManager, either
 * built from a connection string or shared from the caller, so connection lifetime stays with that
 * DBManager. Lookups by name throw when no row exists, while lookups by key fall back to an empty
 * DocumentMap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace FieldsHelper
{
    public class DWHelper
    {

        DBManager mDbManager = null;

        public DWHelper(string dbConnectionString, string clientSelectorPath = null)
        {
            mDbManager = new DBManager(dbConnectionString, clientSelectorPath);
        }

        /// <summary>
        /// Passing an existing DBManager lets several helpers reuse its single shared connection.
        /// </summary>
        public DWHelper(FieldsHelper.DBManager dbManager)
        {
            this.mDbManager = dbManager;
        }

        /// <summary>
        /// Gets data window using stored FieldsHelper.dll.
        /// </summary>
        /// <param name="strName">Data window name.</param>
        /// <returns></returns>
        public DataWindow GetDW(string strName)
        {
            DataTable dt = mDbManager.GetDataWindow(strName);

            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first row is used; the query has already narrowed the rows to the
                // highest version.
                Byte[] data = dt.Rows[0]["CONTENTS"] as byte[];

                Byte[] uncompressed = DataCompression.UnCompress(data);

                // Encoding.Default decodes with the process's default code page, so non-ASCII text
                // comes out right only if the bytes were written in that same encoding.
                string strContents = System.Text.Encoding.Default.GetString(uncompressed);

                DataWindow DW = new DataWindow(strContents);
                DW.Name = strName;

                return DW;
            }
            else
            {
                throw new Exception("DataWindow not found: " + strName);
            }
        }

        /// <summary>
        /// Reads the text between the DWCTabs property tag and the next closing Property tag. Each
        /// '\n'-separated line is split on '\r' into name and tag, so "A\rX\nB\rY" gives {A: X, B:
        /// Y}. With no DWCTabs tag or closing tag it returns an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ParseDWC(string xml)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            int pos = xml.IndexOf("<Property name=\"DWCTabs\">");
            if (pos >= 0)
            {
                pos += "<Property name=\"DWCTabs\">".Length;

                int endPos = xml.IndexOf("</Property>", pos);
                if (endPos > 0)
                {
                    string tabString = xml.Substring(pos, endPos - pos);

                    string[] tabs = tabString.Split('\n');

                    foreach (string tab in tabs)
                    {
                        string[] nameTag = tab.Split('\r');
                        // Lines without a '\r' are skipped, and anything after a second '\r' is
                        // ignored.
                        if (nameTag.Length > 1)
                        {
                            // Dictionary.Add throws ArgumentException if the same tab name appears
                            // twice.
                            result.Add(nameTag[0], nameTag[1]);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets DWC data window using stored FieldsHelper.dll.
        /// </summary>
        /// <param name="strName">Data window name.</param>
        /// <returns></returns>
        public Dictionary<string, string> GetDWC(string strName)
        {
            DataTable dt = mDbManager.GetDWC(strName);

            if (dt != null && dt.Rows.Count > 0)
            {
                Byte[] data = dt.Rows[0]["CONTENTS"] as byte[];

                Byte[] uncompressed = DataCompression.UnCompress(data);

                string strContents = System.Text.Encoding.Default.GetString(uncompressed);

                // Unlike GetDW, only the parsed tab dictionary is returned, not a DataWindow.
                return ParseDWC(strContents);
            }
            else
            {
                throw new Exception("DataWindow not found: " + strName);
            }
        }

        /// <summary>
        /// Gets report templates.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, Decimal>> GetTemplates()
        {
            List<KeyValuePair<string, Decimal>> returnList = new List<KeyValuePair<string, decimal>>();

            DataTable dt = mDbManager.GetTemplates();

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The cast requires the key column to arrive as decimal; a null key would
                    // throw InvalidCastException.
                    returnList.Add(new KeyValuePair<string, decimal>(dr["NAME"].ToString(), (decimal)dr["REPORT_TEMPLATE_KEY"]));
                }
            }

            return returnList;
        }

        public DocumentMap GetTemplate(decimal key)
        {
            DocumentMap retVal = null;

            DataTable dt = mDbManager.GetTemplate(key);

            if (dt != null && dt.Rows.Count > 0)
            {
                // DocumentMap.Deserialize returns null when the MAP text fails to parse, so this
                // method can return null despite the fallback below.
                retVal = DocumentMap.Deserialize(dt.Rows[0]["MAP"].ToString());
            }
            else
            {
                retVal = new DocumentMap();
            }

            return retVal;
        }

        /// <summary>
        /// Gets autotexts used in this document.
        /// </summary>
        /// <param name="bodies">only query bodies</param>
        /// <returns>List of KeyValuePair of <string, decimal> name pair.</returns>
        public List<KeyValuePair<string, Decimal>> GetAutoTexts(bool bodies)
        {
            List<KeyValuePair<string, Decimal>> returnList = new List<KeyValuePair<string, decimal>>();

            // true returns only 'Standard Answer' auto texts; false returns all other active ones.
            DataTable dt = mDbManager.GetAutoTexts(bodies);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    returnList.Add(new KeyValuePair<string, decimal>(dr["NAME"].ToString(), (decimal)dr["AUTO_TEXT_KEY"]));
                }
            }

            return returnList;
        }

        public DocumentMap GetAutoText(decimal key)
        {
            DocumentMap retVal = null;

            DataTable dt = mDbManager.GetAutoText(key);

            if (dt != null && dt.Rows.Count > 0)
            {
                // Same rule as GetTemplate: a parse failure yields null, a missing row yields an
                // empty map.
                retVal = DocumentMap.Deserialize(dt.Rows[0]["MAP"].ToString());
            }
            else
            {
                retVal = new DocumentMap();
            }

            return retVal;
        }
    }
}
