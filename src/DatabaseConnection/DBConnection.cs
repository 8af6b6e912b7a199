/*
 * Runs ODBC commands against the database given by the DBConnection connection string, which the
 * constructor reads once from the application configuration. Each call opens its own connection,
 * attaches it to the caller's command and disposes it on return.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;

namespace DatabaseConnection
{
    public class DBConnection
    {
        string connectionString = "";

        public DBConnection()
        {
            connectionString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
        }

        public Boolean DAL_ExecuteQuery(OdbcCommand dbCommand)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                dbCommand.Connection = connection;

                try
                {
                    connection.Open();
                    dbCommand.ExecuteNonQuery();
                }
                catch (OdbcException)
                {
                    // Only ODBC errors become false; any other exception reaches the caller.
                    return false;
                }
            }

            return true;
        }

        public DataTable DAL_RetrieveData(OdbcCommand dbCommand)
        {
            DataTable dt = new DataTable();

            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                dbCommand.Connection = connection;
                // Fill opens and closes the still-closed connection itself, and its errors are not
                // caught here.
                new OdbcDataAdapter(dbCommand).Fill(dt);
            }

            return dt;
        }
    }
}
