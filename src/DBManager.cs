/*
 * Keeps one lazily opened Oracle connection and runs fixed read-only queries on it, each filling
 * and returning a DataTable. Every query method calls getDBConnection, so the first query opens
 * the connection and later queries reuse the same instance until CloseConnection disposes it. The
 * optional client selector runs in the constructor, before any connection exists.
 * Configuration-file queries return only the highest version stored for a name, and name arguments
 * are wrapped as "DataWindow.<name>.dw.xml" or "DataWindow.<name>.dwc.xml" before lookup.
 */
using System.Linq;
using System.Data;

using Oracle.DataAccess.Client;
using OracleClientSelector;

namespace FieldsHelper
{
    public class DBManager
    {

        /// <summary>
        /// Shared by every query method; null until the first getDBConnection call, and null again
        /// after CloseConnection disposes it.
        /// </summary>
        OracleConnection mConnection = null;
        string mConnectionString = string.Empty;

        /// <summary>
        /// Only stores the connection string, so a bad string first shows up when a query opens the
        /// connection.
        /// </summary>
        public DBManager(string strConnectionString, string clientSelectorPath = null)
        {
            mConnectionString = strConnectionString;

            // When a path is given, the selector runs here, which puts it before the first
            // OracleConnection this instance can create.
            if (clientSelectorPath != null)
            {
                OracleClientAutomaticSelector oracleClientSelector = new OracleClientSelector.OracleClientAutomaticSelector();

                oracleClientSelector.SelectOracleClientFromXCopyVersion(clientSelectorPath);

            }
        }

        /// <summary>
        /// Gets Open database connection.
        /// </summary>
        /// <returns></returns>
        public OracleConnection getDBConnection()
        {
            // Each call returns the same instance, so closing it outside CloseConnection affects
            // every caller until the next call reopens it.
            if (mConnection == null)
            {
                mConnection = new OracleConnection { ConnectionString = mConnectionString };
            }
            
            // A connection that exists but is not open, for example one closed by a caller, is
            // reopened here rather than recreated.
            if (mConnection.State != ConnectionState.Open) mConnection.Open();
            
            return mConnection;
        }

        public void CloseConnection()
        {
            try
            {
                // Only an open connection is closed, disposed and forgotten; in any other state it
                // stays in mConnection and is reused. If getDBConnection was never called, the
                // null field throws inside the try and the empty catch absorbs it, so the call
                // does nothing.
                if (mConnection.State == ConnectionState.Open)
                {
                    mConnection.Close();
                    mConnection.Dispose();
                    mConnection = null;
                }
            }
            catch
            {
            }
        }

        public DataTable GetTemplate(decimal key)
        {
            var dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // Uses a single positional :key placeholder, so the one parameter added below
                // binds without BindByName; no matching key gives an empty table.
                dbCommand.CommandText = @"SELECT *
                                    FROM REPORT_TEMPLATE
                                    WHERE REPORT_TEMPLATE_KEY = :key";

                dbCommand.Parameters.Add("key", key);

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns every template with four columns, without filter or ordering.
        /// </summary>
        public DataTable GetTemplates()
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                dbCommand.CommandText = @"SELECT REPORT_TEMPLATE_KEY, NAME, DESCRIPTION, REPORT_TEMPLATE_TYPE_KEY
                                           FROM REPORT_TEMPLATE";

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetAutoText(decimal key)
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // Inactive rows are excluded, so an inactive or unknown key both give an empty
                // table.
                dbCommand.CommandText = @"SELECT *
                                         FROM AUTO_TEXT
                                         WHERE ACTIVE = 'Y'
                                         AND AUTO_TEXT_KEY = :key";

                dbCommand.Parameters.Add("key", key);

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetAutoTexts(bool bOnlyBodies)
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                // comp can only be "<>" or "=", so the formatted SQL text varies only by that
                // fixed operator. true selects rows of the 'Standard Answer' type; false selects
                // active rows of every other type.
                string comp = "<>";

                if (bOnlyBodies == true)
                {
                    comp = "=";
                }

                dbCommand.Connection = getDBConnection();
                dbCommand.CommandText = string.Format(@"SELECT AUTO_TEXT_KEY, NAME, DESCRIPTION, AUTO_TEXT_TYPE_KEY
                                                       FROM AUTO_TEXT
                                                       WHERE ACTIVE = 'Y'
                                                       AND AUTO_TEXT_TYPE_KEY {0} (SELECT AUTO_TEXT_TYPE_KEY 
                                                                                   FROM AUTO_TEXT_TYPE
                                                                                   WHERE NAME = 'Standard Answer')", comp);

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetDataWindow(string name)
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // The inner max ignores type, so the returned row must be of type DATAWINDOW and
                // also hold the highest version stored for that name.
                dbCommand.CommandText = @"select * from configuration_file cf
                                    where type = 'DATAWINDOW'
                                    and name = :name
                                    and version = (select max(version) from configuration_file
                                                    where name = :name)";

                // :name appears twice but only one parameter is added; binding by name lets both
                // placeholders use it, whereas positional binding would expect two parameters.
                dbCommand.BindByName = true;
                // For example "Orders" is looked up as "DataWindow.Orders.dw.xml".
                dbCommand.Parameters.Add("name", "DataWindow." + name + ".dw.xml");

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetDataWindows()
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // The correlated subquery keeps one row per name: a name stored with versions 1, 2
                // and 3 yields only the version 3 row. The '.dw.xml' suffix does not match names
                // ending in '.dwc.xml', so the two lists stay separate.
                dbCommand.CommandText = @"select configuration_file_key, name
                                    from configuration_file cf
                                    where type = 'DATAWINDOW'
                                    and name like 'DataWindow.%.dw.xml'
                                    and version = (select max(version) from configuration_file
                                                    where cf.name = name)";

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetDWC(string name)
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // Same latest-version lookup as GetDataWindow, but for the ".dwc.xml" name.
                dbCommand.CommandText = @"select * from configuration_file cf
                                    where type = 'DATAWINDOW'
                                    and name = :name
                                    and version = (select max(version) from configuration_file
                                                    where name = :name)";

                // Needed for the same reason as in GetDataWindow: one parameter serves both :name
                // placeholders.
                dbCommand.BindByName = true;
                dbCommand.Parameters.Add("name", "DataWindow." + name + ".dwc.xml");

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

        public DataTable GetDWCs()
        {
            DataTable dt = new DataTable();
            using (OracleCommand dbCommand = new OracleCommand())
            {
                dbCommand.Connection = getDBConnection();
                // Lists the latest version of each '.dwc.xml' entry, mirroring GetDataWindows.
                dbCommand.CommandText = @"select configuration_file_key, name
                                    from configuration_file cf
                                    where type = 'DATAWINDOW'
                                    and name like 'DataWindow.%.dwc.xml'
                                    and version = (select max(version) from configuration_file
                                                    where cf.name = name)";

                using (OracleDataAdapter da = new OracleDataAdapter(dbCommand))
                {
                    da.Fill(dt);
                }
            }

            return dt;
        }

    }

}
