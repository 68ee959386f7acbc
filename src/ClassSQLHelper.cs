/*
 * Runs SQL Server commands on a fresh connection per call, with methods for affected-row counts,
 * inserted identities, whole scripts, scalars and readers. Most methods catch execution failures,
 * store the exception text in the shared error field, show it only when debug is set, and return a
 * sentinel: -1, false or null. The V2 methods and ExecuteScalar let exceptions through. Readers
 * are opened with CloseConnection, so the caller owns the returned reader, and closing it releases
 * the connection.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region CLASSEGSQLHELPER (V3.0 - FINAL)
    internal class ClassSqlHelper
    {
        public string ConnectionString;
        public bool debug = false;
        /// <summary>
        /// Holds the text of the last caught exception. It is overwritten on failure but never
        /// cleared on success, so check the return value first.
        /// </summary>
        public string error = "";

        /// <summary>
        /// Exécute un SQL INSERT, UPDATE ou DELETE. Retourne le nombre de lignes affectées.
        /// </summary>
        public int ExecuteNonQuery(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    // AddRange throws on an explicit null array; calling with no parameters passes
                    // an empty array, which is fine.
                    cmd.Parameters.AddRange(parameters);
                    // Opening happens outside the try, so connection failures throw to the caller
                    // rather than returning -1.
                    conn.Open();
                    try
                    {
                        // Returns the number of rows affected. SET NOCOUNT ON or a non-DML
                        // statement also yields -1, the same value as the error sentinel.
                        return cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (debug) MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        error = ex.ToString();
                        return -1; // Indicateur d'erreur
                    }
                }
            }
        }

        /// <summary>
        /// Exécute un SQL INSERT et retourne l'ID généré (Identité).
        /// Gère automatiquement "SELECT SCOPE_IDENTITY()".
        /// </summary>
        public int ExecuteInsertWithIdentity(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Ajoute automatiquement la récupération d'ID si c'est une requête INSERT SQL
                if (commandType == System.Data.CommandType.Text && commandText.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase))
                {
                    commandText += "; SELECT SCOPE_IDENTITY();";
                }

                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    cmd.Parameters.AddRange(parameters);
                    conn.Open();
                    try
                    {
                        // ExecuteScalar takes the first column of the first row returned.
                        // SCOPE_IDENTITY gives a decimal that Convert.ToInt32 narrows; DBNull,
                        // meaning no identity, or a value beyond int range throws into the catch.
                        object result = cmd.ExecuteScalar();
                        return result != null ? Convert.ToInt32(result) : -1;
                    }
                    catch (Exception ex)
                    {
                        if (debug) MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        error = ex.ToString();
                        return -1; // Indicateur d'erreur
                    }
                }
            }
        }

        /// <summary>
        /// Exécute un script SQL complet (multi-instructions).
        /// </summary>
        public bool ExecuteScript(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    // 300 seconds instead of the default 30, applied to the whole batch.
                    cmd.CommandTimeout = 300; // Timeout long pour les scripts

                    // Unlike the other methods, this one accepts null or empty parameters.
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }

                    try
                    {
                        // Open is inside the try here, so connection failures also return false.
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (debug) MessageBox.Show(ex.ToString(), "Erreur d'exécution du script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        error = ex.ToString();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns nothing and lets every failure reach the caller.
        /// </summary>
        public void ExecuteNonQueryV2(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public SqlDataReader ExecuteReaderV2(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            // Not in a using, because the connection must outlive this method; it is closed
            // through the reader.
            SqlConnection conn = new SqlConnection(connectionString);
            using (SqlCommand cmd = new SqlCommand(commandText, conn))
            {
                cmd.CommandType = commandType;
                if (parameters != null) cmd.Parameters.AddRange(parameters);
                conn.Open();
                try
                {
                    return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                catch
                {
                    // Releases the connection only when no reader was created, then rethrows.
                    conn.Dispose();
                    throw;
                }
            }
        }

        public object ExecuteScalar(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    cmd.Parameters.AddRange(parameters);
                    conn.Open();
                    // Returns null when there are no rows and DBNull for a NULL value; errors,
                    // including open failures, propagate.
                    return cmd.ExecuteScalar();
                }
            }
        }

        public SqlDataReader ExecuteReader(string connectionString, string commandText, System.Data.CommandType commandType, params SqlParameter[] parameters)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            SqlDataReader reader = null;
            using (SqlCommand cmd = new SqlCommand(commandText, conn))
            {
                cmd.CommandType = commandType;
                cmd.Parameters.AddRange(parameters);
                // 0 means the command never times out.
                cmd.CommandTimeout = 0;
                conn.Open();
                try
                {
                    reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {
                    if (debug) MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    error = ex.ToString();
                    // No reader holds the connection, so it goes back to the pool here.
                    conn.Dispose();
                }
                // Null when execution failed, so callers must check before reading.
                return reader;
            }
        }

        public SqlDataReader SqlcmdExecuteReader(SqlCommand cmd)
        {
            SqlDataReader reader = null;
            // Disposing the command leaves its connection open; the returned reader, opened with
            // CloseConnection, closes it when the reader is closed. The connection must already be
            // open. Errors are always shown, whatever debug says, and null is returned.
            using (cmd)
            {
                try
                {
                    reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return reader;
            }
        }
    }
    #endregion
}
