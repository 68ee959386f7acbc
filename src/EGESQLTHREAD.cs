/*
 * Runs the command held in the fields on the shared static connection string and discards any
 * result by disposing the reader at once. Because debug is on, failures appear in a message box.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms
{
    #region CLASS ** NEWTHREAD ((EGNOUVEAUTHREAD))

    internal class EGESQLTHREAD
    {
        public List<SqlParameter> parameters = new List<SqlParameter>();
        public string commandText;
        public CommandType commandType;

        public void RunBackgroundQuery()
        {
            ClassSqlHelper SH = new ClassSqlHelper() { debug = true };
            SH.ExecuteReader(StaticVar.sqlConnectionString, commandText, commandType, parameters.ToArray())?.Dispose();
        }
    }
    #endregion
    
}
