/*
 * Probes whether a SQL Server connection opens, returning true on success and false on an empty
 * string or any failure to open.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    public class ClassDatabaseTester
    {
        /// <summary>
        /// Test de connexion rapide SQL avec un timeout court
        /// </summary>
        public bool CanConnectToSql(string connectionString, int fastTimeoutSeconds = 5)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }

            // Parsed outside the try, so a malformed connection string throws to the caller
            // instead of yielding false.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            // Only the copy gets the short timeout, e.g. 5 seconds, whatever the original string
            // specified.
            builder.ConnectTimeout = fastTimeoutSeconds;

            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (SqlException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
