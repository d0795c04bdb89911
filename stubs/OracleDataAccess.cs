// Stand-in for Oracle's client library (ODP.NET, Oracle.DataAccess.Client), which cannot be had here.
// It holds only the members DBManager calls and hands each call on to the matching Npgsql class:
// the connection string it is given is PostgreSQL's.
using System;
using System.Data;
using System.Text.RegularExpressions;

using Npgsql;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal NpgsqlConnection mConnection = new NpgsqlConnection();

        public string ConnectionString
        {
            get { return mConnection.ConnectionString; }
            set { mConnection.ConnectionString = value; }
        }

        public ConnectionState State
        {
            get { return mConnection.State; }
        }

        public void Open()
        {
            mConnection.Open();
        }

        public void Close()
        {
            mConnection.Close();
        }

        public void Dispose()
        {
            mConnection.Dispose();
        }
    }

    public class OracleCommand : IDisposable
    {
        internal NpgsqlCommand mCommand = new NpgsqlCommand();
        private OracleConnection mConnection = null;

        public OracleConnection Connection
        {
            get { return mConnection; }
            set
            {
                mConnection = value;
                mCommand.Connection = value.mConnection;
            }
        }

        public string CommandText
        {
            get { return mCommand.CommandText; }
            set { mCommand.CommandText = value; }
        }

        public OracleParameterCollection Parameters
        {
            get { return new OracleParameterCollection(mCommand.Parameters); }
        }

        /// <summary>
        /// Off by default, as in Oracle's client: then the n-th placeholder takes the n-th parameter, whatever its name.
        /// </summary>
        public bool BindByName { get; set; }

        /// <summary>
        /// The command text is rewritten in place, so after an adapter is built, CommandText shows
        /// every placeholder renamed to its positional parameter's name. ODP.NET binds by position
        /// without changing the text. For example, ":a, :b" with parameters x and y becomes ":x,
        /// :y".
        /// </summary>
        internal NpgsqlCommand Bound()
        {
            if (!BindByName)
            {
                int position = 0;
                mCommand.CommandText = Regex.Replace(mCommand.CommandText, @":\w+", placeholder =>
                {
                    if (position >= mCommand.Parameters.Count)
                    {
                        throw new InvalidOperationException("ORA-01008: not all variables bound");
                    }
                    return ":" + mCommand.Parameters[position++].ParameterName;
                });
            }
            return mCommand;
        }

        public void Dispose()
        {
            mCommand.Dispose();
        }
    }

    public class OracleParameterCollection
    {
        private NpgsqlParameterCollection mParameters;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters)
        {
            mParameters = parameters;
        }

        public void Add(string name, object value)
        {
            mParameters.AddWithValue(name, value);
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        private NpgsqlDataAdapter mAdapter;

        public OracleDataAdapter(OracleCommand command)
        {
            mAdapter = new NpgsqlDataAdapter(command.Bound());
        }

        public int Fill(DataTable dataTable)
        {
            return mAdapter.Fill(dataTable);
        }

        public void Dispose()
        {
            mAdapter.Dispose();
        }
    }
}
