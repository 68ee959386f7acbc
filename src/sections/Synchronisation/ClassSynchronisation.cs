/*
 * Copies rows from an external source database into a table of the [External] schema, one
 * configured script at a time, and records counts and errors in [Spy] log tables. syncdata drives
 * the run: it opens a log row, loads the script's settings and this source's current destination
 * rows, then loads the source either at once or one year at a time. Each source row is matched to
 * a destination row by the table's unique-key columns, and insert or update stored-procedure calls
 * are queued and run in batches, each batch inside its own transaction. Destination rows left
 * unmatched can be deleted by primary key when AllowDelete is set. Counters in public fields are
 * shared by every step, copied into optional grid cells as the run goes on, and saved to the log
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

// Synchronisation optimisée

namespace LanneVia.Sync.WinForms.Sections.Synchronisation
{
    /// <summary>
    /// One instance holds the state of a run: report counters, optional UI cells and log ids are
    /// public fields set or read by the caller, and every private step below updates them in place.
    /// </summary>
    internal class ClassSynchronisation
    {
        // Variables de rapport
        public bool AllowDelete;
        /// <summary>
        /// Source row count: the whole result for a normal run, the running total over all periods
        /// for a temporal one.
        /// </summary>
        public int nb_row_source;
        public int nb_row_destination;
        /// <summary>
        /// Set equal to nb_row_destination when the configuration loads and shown in its own cell.
        /// </summary>
        public int nb_row_destination_wait;
        /// <summary>
        /// Incremented once per compared source row; it is not copied to any report cell or to the
        /// final log.
        /// </summary>
        public int nb_row_watched;
        public int nb_row_added;
        public int nb_row_updated;
        public int nb_row_ignored;
        /// <summary>
        /// Rows still to handle in the current phase: set to the source or period count, lowered
        /// once per compared row, then reset to the number of rows to delete during deletions.
        /// </summary>
        public int nb_row_waiting;
        public int nb_row_deleted;
        /// <summary>
        /// Rows whose statement failed with a server message containing FOREIGN KEY; every other
        /// failure is counted in nb_row_error.
        /// </summary>
        public int nb_row_error_fk;
        public int nb_row_error;
        /// <summary>
        /// Name of the destination table, set when the configuration loads.
        /// </summary>
        public string tableupdated;

        // Contrôles UI
        public Control formulaire;
        public Form form;
        /// <summary>
        /// Each cell is optional: every write to one is guarded by a null check, so a caller can
        /// bind only the columns it displays.
        /// </summary>
        public DataGridViewCell cell_nb_destination;
        public DataGridViewCell cell_nb_destination_wait;
        public DataGridViewCell cell_nb_source;
        public DataGridViewCell cell_nb_wait;
        public DataGridViewCell cell_nb_add;
        public DataGridViewCell cell_nb_edit;
        public DataGridViewCell cell_nb_fk;
        public DataGridViewCell cell_nb_error;
        public DataGridViewCell cell_nb_delete;
        public DataGridViewCell cell_nb_done;
        public DataGridViewCell cell_status;

        /// <summary>
        /// Id of this table's row in [Spy].[SyncTables], kept as text; "0" means no row was
        /// created, and FinalizeLog then writes nothing.
        /// </summary>
        public string id_log;
        /// <summary>
        /// Sent as HeaderId with the new log row, so the caller sets it before syncdata.
        /// </summary>
        public string id_log_lot;
        /// <summary>
        /// Label of the period being loaded in a temporal run, also shown in the status cell.
        /// </summary>
        public string periode = "";
        /// <summary>
        /// True by default: failures then open modal message boxes, one per failed statement in
        /// ExecuteCommandSafe.
        /// </summary>
        public bool debug = true;
        string ChampsPK;
        public int source_id;
        /// <summary>
        /// When true, matched rows are never updated, only counted as ignored;
        /// LoadSyncConfiguration is the only place that sets it, and only to true.
        /// </summary>
        public bool invariable;

        /// <summary>
        /// Version optimisée de la synchronisation
        /// </summary>
        public void syncdata(int querysource_id)
        {
            // Any exception from a step ends the run here, and closing the log is still attempted;
            // a failure while closing it is swallowed.
            try
            {
                // 0) Initialisation
                UpdateSyncStep(SyncStep.Initializing);
                // Each status change is followed by a 200 ms block of the calling thread.
                System.Threading.Thread.Sleep(200);

                // 1) Logging initial
                InitializeLog(querysource_id);

                // 2) Chargement configuration table source
                UpdateSyncStep(SyncStep.ChangingSourceTable);
                System.Threading.Thread.Sleep(200);
                var syncConfig = LoadSyncConfiguration(querysource_id);
                // A script id with no configuration row returns here without calling FinalizeLog,
                // so the log row opened above gets no end stamp.
                if (syncConfig == null)
                    return;

                // 3) Chargement table destination optimisé
                UpdateSyncStep(SyncStep.LoadingDestination);
                System.Threading.Thread.Sleep(200);

                if (syncConfig.Temporel)
                {
                    ProcessTemporalSyncOptimized(syncConfig);
                }
                else
                {
                    ProcessNormalSyncOptimized(syncConfig);
                }

                // 8) Finalisation du log
                FinalizeLog();
            }
            catch (Exception ex)
            {
                if (debug)
                    MessageBox.Show("Erreur synchronisation: " + ex.Message);
                
                // Assurer la finalisation même en cas d'erreur
                TryFinalizeLog();
            }
        }

        /// <summary>
        /// Met à jour l'étape de synchronisation en cours
        /// </summary>
        private void UpdateSyncStep(SyncStep step, string additionalInfo = "")
        {
            // Without a status cell nothing is shown and the form is not refreshed either.
            if (cell_status == null) return;

            string message;
            switch (step)
            {
                case SyncStep.Initializing:
                    message = "Initialisation...";
                    break;
                case SyncStep.ChangingSourceTable:
                    message = "Chargement de la table source";
                    break;
                case SyncStep.LoadingDestination:
                    message = "Chargement de la table destination";
                    break;
                case SyncStep.ComparingSourceDestination:
                    message = "Comparaison de la source avec la destination";
                    break;
                case SyncStep.LoadingSourcePeriod:
                    // Only this step uses additionalInfo, which receives "complète" or the period
                    // label.
                    message = $"Chargement de la source {additionalInfo}";
                    break;
                case SyncStep.ProcessingDeletions:
                    message = "Traitement des suppressions";
                    break;
                case SyncStep.Completed:
                    message = "Terminé";
                    break;
                default:
                    message = "En cours...";
                    break;
            }

            cell_status.Value = message;
            
            // Refresh UI si nécessaire
            try
            {
                if (formulaire != null)
                {
                    formulaire.Refresh();
                    // Refresh repaints now and DoEvents handles pending window messages, since the
                    // whole synchronisation runs synchronously on the caller's thread; any
                    // exception here is ignored.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch { }
        }

        /// <summary>
        /// Initialisation du logging
        /// </summary>
        private void InitializeLog(int querysource_id)
        {
            // Reset to "0" first, the value FinalizeLog checks before writing anything.
            id_log = "0";
            ClassSqlHelper sql = new ClassSqlHelper();
            sql.debug = false;
            // scope_identity() returns the id of the row this statement inserted; the result
            // column is named id and is read below as Id, which SqlDataReader resolves without
            // regard to case.
            string sqlinsert = "insert into [Spy].[SyncTables] ([HeaderId],[SyncScriptId]) values (@HeaderId,@SyncScriptId); select scope_identity() as id;";
            List<SqlParameter> sqlparameters = new List<SqlParameter>();
            sqlparameters.Add(new SqlParameter("@HeaderId", id_log_lot));
            sqlparameters.Add(new SqlParameter("@SyncScriptId", querysource_id));

            using (SqlDataReader reader = sql.ExecuteReader(StaticVar.sqlConnectionString, sqlinsert, CommandType.Text, sqlparameters.ToArray()))
            {
                while (reader.Read())
                {
                    id_log = reader["Id"].ToString();
                }
            }
        }

        /// <summary>
        /// Chargement optimisé des clés uniques
        /// </summary>
        private List<string> LoadUniqueKeys(string tableName)
        {
            // Columns of every UNIQUE constraint on the [External] table, except SourceId, form
            // the match key; the destination load already filters on SourceId. Both key builders
            // use this same list, so its order, whatever the server returns, is the same on both
            // sides.
            string query = @"
select COLUMN_NAME
from information_schema.table_constraints TC
inner join information_schema.constraint_column_usage CC on TC.Constraint_Name = CC.Constraint_Name
where CONSTRAINT_TYPE = 'UNIQUE'
    and TC.TABLE_SCHEMA = 'External'
    and TC.TABLE_NAME = @TableName
    and COLUMN_NAME <> 'SourceId'";

            List<string> keys = new List<string>();
            ClassSqlHelper sql = new ClassSqlHelper();
            SqlParameter[] keyParameters = new SqlParameter[] { new SqlParameter("@TableName", tableName) };
            
            using (SqlDataReader rd = sql.ExecuteReader(StaticVar.sqlConnectionString, query, CommandType.Text, keyParameters))
            {
                while (rd.Read())
                {
                    keys.Add(rd["COLUMN_NAME"].ToString());
                }
            }

            // With no unique constraint the list is empty, every key becomes the empty string, and
            // the destination lookup holds only the first destination row.
            return keys;
        }

        /// <summary>
        /// Chargement optimisé des données avec gestion mémoire
        /// </summary>
        private DataTable LoadDataTable(string query, string connectionString)
        {
            // The full result is read into memory under the table name "data", which is then read
            // back from the DataSet.
            ClassMssqlLoader loader = new ClassMssqlLoader();
            return loader.sql_to_dataset("data", query, connectionString).Tables["data"];
        }

        private DataTable LoadDataTableWithParams(string query, string connectionString, SqlParameter[] parameters)
        {
            ClassMssqlLoader loader = new ClassMssqlLoader();
            return loader.sql_to_dataset_with_params("data", query, connectionString, parameters, CommandType.Text).Tables["data"];
        }

        /// <summary>
        /// Création optimisée des commandes SQL
        /// </summary>
        private SqlCommand CreateCommand(DataRow sourceRow, string storedProcedure)
        {
            // The command has no connection yet; ExecuteCommandsBatch attaches one and its
            // transaction just before running it.
            SqlCommand cmd = new SqlCommand(storedProcedure);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@SourceId", source_id));

            foreach (DataColumn col in sourceRow.Table.Columns)
            {
                // Each source column becomes a parameter of the same name, so the insert and
                // update procedures must accept the source query's column names; a column holding
                // DBNull sends no parameter at all.
                string paramName = "@" + col.ColumnName;
                object val = sourceRow[col.ColumnName];
                
                if (val.GetType().ToString() != "System.DBNull")
                {
                    cmd.Parameters.Add(new SqlParameter(paramName, val));
                }
            }

            return cmd;
        }

        /// <summary>
        /// Exécution optimisée des commandes en batch
        /// </summary>
        private void ExecuteCommandsBatch(List<SqlCommand> updateCommands, List<SqlCommand> insertCommands)
        {
            // Called at each batch boundary and once more after the last row, when both lists may
            // be empty.
            if (updateCommands.Count == 0 && insertCommands.Count == 0)
                return;

                        // Each batch opens its own connection and transaction; updates run before
                        // inserts, and a single command's failure is caught, logged and counted by
                        // ExecuteCommandSafe, so the loop goes on.
                        using (SqlConnection conn = new SqlConnection(StaticVar.sqlConnectionString))
            {
                conn.Open();

                // Error total before the batch, used below so no row is counted twice if the whole
                // batch fails. Example: 100 commands of which 3 failed one by one, then Commit
                // throws: nb_row_error rises by 100 − 3 = 97, a total rise of 100 across both
                // error counters.
                int errorsBefore = nb_row_error + nb_row_error_fk;
                // Utilisation de transactions pour les performances
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Exécution des updates
                        foreach (var cmd in updateCommands)
                        {
                            cmd.Connection = conn;
                            cmd.Transaction = transaction;
                            ExecuteCommandSafe(cmd);
                        }

                        // Exécution des inserts
                        foreach (var cmd in insertCommands)
                        {
                            cmd.Connection = conn;
                            cmd.Transaction = transaction;
                            ExecuteCommandSafe(cmd);
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Nothing of the batch is kept: its rows are not written, and each one not
                        // already counted as an error becomes one.
                        nb_row_added -= insertCommands.Count;
                        nb_row_updated -= updateCommands.Count;
                        nb_row_error += insertCommands.Count + updateCommands.Count - (nb_row_error + nb_row_error_fk - errorsBefore);
                        // Rollback undoes this batch only; earlier batches were already committed.
                        transaction.Rollback();
                        if (debug)
                            Console.WriteLine("Erreur batch SQL: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Exécution sécurisée d'une commande avec gestion d'erreurs
        /// </summary>
        private void ExecuteCommandSafe(SqlCommand cmd)
        {
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                
                // Log de l'erreur
                try
                {
                    string logQuery = "insert into [Spy].[SyncErrors] ([SyncTableId],[Parameters],[ErrorMessage]) values(@log_id,@log_params,@log_error)";
                    ClassSqlHelper sql = new ClassSqlHelper();
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters.Add(new SqlParameter("@log_id", id_log));
                    // Logs the procedure name followed by name=value for each parameter, tied to
                    // this run through id_log.
                    parameters.Add(new SqlParameter("@log_params", cmd.CommandText + " " + string.Join(", ", cmd.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName + "=" + p.Value))));
                    parameters.Add(new SqlParameter("@log_error", error));
                    
                    using (sql.ExecuteReader(StaticVar.sqlConnectionString, logQuery, CommandType.Text, parameters.ToArray()))
                    {
                        // Juste pour exécuter
                    }
                }
                catch { } // Éviter les erreurs en cascade

                // Compter les erreurs
                if (error.Contains("FOREIGN KEY"))
                {
                    // Classified by the server message text alone: FOREIGN KEY counts here, while
                    // UNIQUE KEY and any other message both go to nb_row_error.
                    nb_row_error_fk++;
                }
                else if (error.Contains("UNIQUE KEY"))
                {
                    nb_row_error++;
                }
                else
                {
                    nb_row_error++;
                }

                // With debug on, every failing row opens a modal box that halts the run until it
                // is closed.
                if (debug)
                    MessageBox.Show("Erreur SQL: " + error);
            }
        }

        /// <summary>
        /// Finalisation sécurisée du log
        /// </summary>
        private void TryFinalizeLog()
        {
            // Used only from syncdata's catch, so an error while writing the log cannot escape the
            // run.
            try
            {
                FinalizeLog();
            }
            catch { } // Éviter les erreurs en cascade
        }

        /// <summary>
        /// Finalisation du log avec statistiques
        /// </summary>
        private void FinalizeLog()
        {
            // Sends the final counters to [Spy].sp_SyncTableFinish for this log row, then stamps
            // EndDate in a second, separate call.
            if (id_log != "0")
            {
                ClassSqlHelper sql = new ClassSqlHelper();
                sql.debug = false;

                List<SqlParameter> sqlparameters = new List<SqlParameter>();
                sqlparameters.Add(new SqlParameter("@log_id", int.Parse(id_log)));
                sqlparameters.Add(new SqlParameter("@log_nbr_destination", nb_row_destination));
                sqlparameters.Add(new SqlParameter("@log_nbr_source", nb_row_source));
                sqlparameters.Add(new SqlParameter("@log_nbr_add", nb_row_added));
                sqlparameters.Add(new SqlParameter("@log_nbr_edit", nb_row_updated));
                sqlparameters.Add(new SqlParameter("@log_nbr_del", nb_row_deleted));
                sqlparameters.Add(new SqlParameter("@log_nbr_fk", nb_row_error_fk));
                sqlparameters.Add(new SqlParameter("@log_nbr_error", nb_row_error));

                using (var reader = sql.ExecuteReader(StaticVar.sqlConnectionString, "[Spy].sp_SyncTableFinish",
                         CommandType.StoredProcedure, sqlparameters.ToArray()))
                {
                    // Juste pour exécuter
                }
            }

            // Stamps the end of this table's own log row.
            if (id_log != "0")
            {
                // getdate() uses the database server's clock, not the client's.
                string sqlupdate = "update [Spy].SyncTables set EndDate = getdate() where id = @log_id";
                ClassSqlHelper sql = new ClassSqlHelper();
                sql.debug = false;
                List<SqlParameter> sqlparameters = new List<SqlParameter>();
                // int.Parse throws if id_log is null or not numeric; from syncdata's catch
                // that exception is then swallowed by TryFinalizeLog.
                sqlparameters.Add(new SqlParameter("@log_id", int.Parse(id_log)));
                
                using (var reader = sql.ExecuteReader(StaticVar.sqlConnectionString, sqlupdate, CommandType.Text, sqlparameters.ToArray()))
                {
                    // Juste pour exécuter
                }
            }
        }

        /// <summary>
        /// Création d'un index optimisé pour la table de destination
        /// </summary>
        private Dictionary<string, DataRow> CreateDestinationLookup(DataTable destinationData, List<string> champsCle)
        {
            // Key is the unique-key values joined with "|"; a DBNull value becomes an empty
            // string, so null and empty text give the same key. Example: key columns A and B
            // holding 12 and DBNull give "12|".
            var lookup = new Dictionary<string, DataRow>();
            
            foreach (DataRow row in destinationData.Rows)
            {
                string key = string.Join("|", champsCle.Select(field => 
                    row[field]?.ToString() ?? ""));
                
                // Éviter les doublons dans la clé
                if (!lookup.ContainsKey(key))
                {
                    // When several destination rows share a key, only the first is kept; the
                    // others are never matched by a source row and never offered for deletion.
                    lookup[key] = row;
                }
            }
            
            // The caller removes each matched key, so what remains afterwards is the set of
            // destination rows that no source row matched.
            return lookup;
        }

        /// <summary>
        /// Traitement optimisé des données source avec batching
        /// </summary>
        private void ProcessSourceDataOptimized(DataTable dt_source, Dictionary<string, DataRow> destinationLookup, 
            SyncConfig config)
        {
            // Batch size and UI frequency depend on the row count of this table, which is one
            // period's rows in a temporal run.
            int batchSize = CalculateOptimalBatchSize(dt_source.Rows.Count);
            int updateFrequency = CalculateUpdateFrequency(dt_source.Rows.Count, batchSize);
            
            // Collections pour batching
            var updateCommands = new List<SqlCommand>();
            var insertCommands = new List<SqlCommand>();

            int processedRows = 0;

            // Passer en mode comparaison
            UpdateSyncStep(SyncStep.ComparingSourceDestination);

            // Each row's key is built from the same ChampsCle columns as the destination key, so
            // every key column must exist in the source query or the DataRow indexer throws; rows
            // are queued, and every batchSize rows the queues run and are cleared.
            foreach (DataRow sourceRow in dt_source.Rows)
            {
                processedRows++;
                nb_row_watched++;
                // Starts from the count set by the caller, so it reaches zero after the last row
                // of this table.
                nb_row_waiting--;

                // Clé de comparaison optimisée (sans switch/case)
                string sourceKey = string.Join("|", config.ChampsCle.Select(field =>
                    sourceRow[field]?.ToString() ?? ""));

                // Recherche O(1) dans le dictionnaire
                if (destinationLookup.TryGetValue(sourceKey, out DataRow destinationRow))
                {
                    // Ligne existe - vérifier les changements
                    destinationLookup.Remove(sourceKey); // Marquer comme traité

                    // The matched key was removed just above, so a later source row with the same
                    // key is treated as new and inserted, and only unmatched rows stay behind for
                    // deletion. With invariable set, no update is ever queued and every match
                    // counts as ignored.
                    if (!invariable && HasChangesOptimized(sourceRow, destinationRow))
                    {
                        // Préparer UPDATE
                        var updateCmd = CreateCommand(sourceRow, config.SpUpdate);
                        updateCommands.Add(updateCmd);
                        // Counters rise when the command is queued, before it runs;
                        // ExecuteCommandsBatch lowers them again if its whole batch fails.
                        nb_row_updated++;
                    }
                    else
                    {
                        nb_row_ignored++;
                    }
                }
                else
                {
                    // Nouvelle ligne - préparer INSERT
                    var insertCmd = CreateCommand(sourceRow, config.SpInsert);
                    insertCommands.Add(insertCmd);
                    nb_row_added++;
                }

                // Traitement par batch pour optimiser les performances
                if (processedRows % batchSize == 0)
                {
                    // Example with batchSize 500: rows 500, 1000 and so on trigger a batch; rows
                    // after the last multiple wait for the final call after the loop.
                    ExecuteCommandsBatch(updateCommands, insertCommands);
                    updateCommands.Clear();
                    insertCommands.Clear();

                    // Mise à jour UI moins fréquente
                    if (processedRows % updateFrequency == 0)
                    {
                        // updateFrequency is always a multiple of batchSize, so this test can only
                        // pass on a batch boundary.
                        UpdateReportOptimized();
                    }
                }
            }

            // Traiter les commandes restantes
            ExecuteCommandsBatch(updateCommands, insertCommands);
            // Runs the remaining queued commands and shows the final counts for this table or
            // period.
            UpdateReportOptimized();
        }

        /// <summary>
        /// Comparaison optimisée des lignes
        /// </summary>
        private bool HasChangesOptimized(DataRow sourceRow, DataRow destinationRow)
        {
            // Comparaison colonne par colonne plus performante que switch(DataType)
            foreach (DataColumn col in sourceRow.Table.Columns)
            {
                // Only columns present on both sides are compared, so a source-only column never
                // causes an update.
                if (destinationRow.Table.Columns.Contains(col.ColumnName))
                {
                    object sourceValue = sourceRow[col.ColumnName];
                    object destValue = destinationRow[col.ColumnName];
                    
                    // Object.Equals compares the boxed values, so DBNull equals DBNull, while
                    // values of different CLR types, such as an Int32 and an Int64 both holding 5,
                    // count as a change.
                    if (!Object.Equals(sourceValue, destValue))
                        return true;
                }
            }
            // No differing column means the row is counted as ignored.
            return false;
        }

        /// <summary>
        /// Calcul du batch size optimal selon le volume
        /// </summary>
        private int CalculateOptimalBatchSize(int totalRows)
        {
            // Example: 2,500 rows fall in the second band and give batches of 500; an empty table
            // gives 100.
            if (totalRows < 1000) return 100;
            if (totalRows < 10000) return 500;
            if (totalRows < 100000) return 1000;
            return 2000;
        }

        /// <summary>
        /// Calcul de la fréquence de mise à jour UI
        /// </summary>
        private int CalculateUpdateFrequency(int totalRows, int batchSize)
        {
            // Mise à jour moins fréquente pour les gros volumes
            int totalBatches = (totalRows + batchSize - 1) / batchSize;
            
            // totalBatches is a ceiling division. Example: 2,500 rows in batches of 500 give 5
            // batches, so the report updates after each one; 150,000 rows in batches of 2,000 give
            // 75 batches and an update every 10,000 rows.
            if (totalBatches <= 10) return batchSize;      // Chaque batch
            if (totalBatches <= 50) return batchSize * 2;  // Tous les 2 batches
            if (totalBatches <= 200) return batchSize * 5; // Tous les 5 batches
            return batchSize * 10;                         // Tous les 10 batches
        }

        /// <summary>
        /// Traitement optimisé des suppressions
        /// </summary>
        private void ProcessDeletionsOptimized(IEnumerable<DataRow> rowsToDelete, string destinationTable)
        {
            UpdateSyncStep(SyncStep.ProcessingDeletions);

            // ToList fixes the rows to delete before the loop; nb_row_deleted restarts at zero and
            // nb_row_waiting becomes the number of rows to delete.
            var deleteList = rowsToDelete.ToList();
            nb_row_deleted = 0;
            nb_row_waiting = deleteList.Count;

            // Traitement optimisé des suppressions
            int updateFrequency = 200; // Update UI toutes les 200 lignes
            int processedRows = 0;

            foreach (DataRow row in deleteList)
            {
                processedRows++;
                // Each row is deleted by its own statement, so a failure affects only that row and
                // is counted in DeleteLost.
                DeleteLostOptimized(row, destinationTable);
                nb_row_waiting--;

                // Mise à jour UI moins fréquente
                if (processedRows % updateFrequency == 0)
                {
                    // The report refreshes every 200 deletions, for example after the 200th and
                    // the 400th.
                    UpdateReportOptimized();
                }
            }
            
            nb_row_waiting = 0;
            UpdateReportOptimized();
        }

        // Configuration de synchronisation
        private class SyncConfig
        {
            /// <summary>
            /// Filled only by LoadSyncConfiguration and passed through the run unchanged.
            /// </summary>
            public string SourceQuery { get; set; }
            public string SourceConnectionString { get; set; }
            public string DestinationTable { get; set; }
            /// <summary>
            /// Procedure names are built as [External].sp_ followed by the table name and _insert
            /// or _update.
            /// </summary>
            public string SpInsert { get; set; }
            public string SpUpdate { get; set; }
            /// <summary>
            /// Unique-key column names used to match source rows to destination rows.
            /// </summary>
            public List<string> ChampsCle { get; set; }
            public bool Temporel { get; set; }
            /// <summary>
            /// Destination rows for the current source_id only, loaded once before any comparison.
            /// </summary>
            public DataTable DestinationData { get; set; }
        }

        /// <summary>
        /// Étapes de synchronisation pour informer l'utilisateur
        /// </summary>
        public enum SyncStep
        {
            /// <summary>
            /// Each value maps to one status text in UpdateSyncStep.
            /// </summary>
            Initializing,
            ChangingSourceTable,
            LoadingDestination,
            ComparingSourceDestination,
            LoadingSourcePeriod,
            ProcessingDeletions,
            Completed
        }

        /// <summary>
        /// Chargement de la configuration depuis la base de données
        /// </summary>
        private SyncConfig LoadSyncConfiguration(int querysource_id)
        {
            // Joins the script to its entity software, which holds the source connection, and to
            // its target table; the integer id is written into the query text.
            string sqlscript = $@"
select 
	EntitySoftwareId = es.Id
	,SourceScript = ss.Script
	,SourceConnString = es.ConnectionString
	,SyncTable = st.Name
	,SyncTemporel = ss.IsTemporel
	,SyncNotToUpdate = ss.IsNotToUpdate
from 
	Setting.SyncScripts ss 
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId 
	inner join Setting.SyncTables st on st.Id = ss.TableId
where 
    ss.Id = {querysource_id}";

            ClassSqlHelper sql = new ClassSqlHelper();
            sql.debug = debug;
            using (SqlDataReader rs = sql.ExecuteReader(StaticVar.sqlConnectionString, sqlscript, CommandType.Text))
            {
                // Only the first row is read; no row makes this method return null, which ends
                // syncdata.
                if (rs.Read())
                {
                    var config = new SyncConfig();
                    
                    config.SourceQuery = rs["SourceScript"].ToString();
                    source_id = int.Parse(rs["EntitySoftwareId"].ToString());
                    config.DestinationTable = rs["SyncTable"].ToString();
                    
                    // The flags are compared with the text "True", which is how a SQL bit read as
                    // a bool converts to string; any other value leaves the default false.
                    if (rs["SyncTemporel"].ToString() == "True")
                        config.Temporel = true;
                    if (rs["SyncNotToUpdate"].ToString() == "True")
                        invariable = true;
                    tableupdated = config.DestinationTable;
                    config.SpInsert = "[External].sp_" + config.DestinationTable + "_insert";
                    config.SpUpdate = "[External].sp_" + config.DestinationTable + "_update";

                    // Connexion source avec déchiffrement
                    ClassEdGeEncrypt encrypt = new ClassEdGeEncrypt();
                    // The stored connection string is decrypted before use.
                    config.SourceConnectionString = encrypt.Decrypt(rs["SourceConnString"].ToString());
                    ClassMssqlLoader classMssqlLoader = new ClassMssqlLoader();
                    // A failed connection test only shows a message, naming the server and database
                    // without the credentials; loading continues with the same connection string.
                    if (!classMssqlLoader.TestSqlConnection(config.SourceConnectionString))
                    {
                        SqlConnectionStringBuilder source = new SqlConnectionStringBuilder(config.SourceConnectionString);
                        CopyableMessageBox.Show(source.DataSource + " / " + source.InitialCatalog, "Erreur de connexion");
                    }

                    // Chargement des clés uniques
                    config.ChampsCle = LoadUniqueKeys(config.DestinationTable);

                    // Chargement destination optimisé
                    string destinationQuery = $"select * from [External].{config.DestinationTable} where SourceId = {source_id}";
                    // Loads every destination row for this source into memory; the comparison and
                    // the deletions both work on this one snapshot.
                    config.DestinationData = LoadDataTable(destinationQuery, StaticVar.sqlConnectionString);
                    nb_row_destination = config.DestinationData.Rows.Count;
                    nb_row_destination_wait = nb_row_destination;

                    if (cell_nb_destination != null) cell_nb_destination.Value = nb_row_destination;
			                    UpdateReportOptimized();

                    return config;
                }
            }

            return null;
        }

        /// <summary>
        /// Mise à jour optimisée de l'interface
        /// </summary>
        private void UpdateReportOptimized()
        {
            // Called often during the run; Invalidate only queues a repaint, unlike the Refresh
            // and DoEvents in UpdateSyncStep, so the cells redraw when the message loop next runs.
            try
            {
                // Mise à jour des cellules du rapport
				if (cell_nb_destination != null) cell_nb_destination.Value = nb_row_destination;
				if (cell_nb_destination_wait != null) cell_nb_destination_wait.Value = nb_row_destination_wait;
				if (cell_nb_source != null) cell_nb_source.Value = nb_row_source;
				if (cell_nb_wait != null) cell_nb_wait.Value = nb_row_waiting;
				if (cell_nb_add != null) cell_nb_add.Value = nb_row_added;
				if (cell_nb_edit != null) cell_nb_edit.Value = nb_row_updated;
				if (cell_nb_fk != null) cell_nb_fk.Value = nb_row_error_fk;
				if (cell_nb_error != null) cell_nb_error.Value = nb_row_error;
				if (cell_nb_delete != null) cell_nb_delete.Value = nb_row_deleted;

                // Refresh du contrôle pour affichage immédiat
                if (formulaire != null)
                {
                    formulaire.Invalidate();
                }

                UpdateLogOptimized();
            }
            catch (Exception ex)
            {
                if (debug)
                    Console.WriteLine("Erreur UpdateReport: " + ex.Message);
            }
        }

        /// <summary>
        /// Mise à jour optimisée du log (moins fréquente)
        /// </summary>
        private void UpdateLogOptimized()
        {
        }

        /// <summary>
        /// Traitement optimisé pour synchronisation normale (non temporelle)
        /// </summary>
        private void ProcessNormalSyncOptimized(SyncConfig config)
        {
            // Chargement source
            UpdateSyncStep(SyncStep.LoadingSourcePeriod, "complète");
            // The whole source result is loaded at once, without parameters.
            DataTable dt_source = LoadDataTable(config.SourceQuery, config.SourceConnectionString);
            // A null table shows the query and returns before any comparison, so the status never
            // reaches Completed.
            if (dt_source == null)
            {
				CopyableMessageBox.Show(config.SourceQuery, "La datasource présente une anomalie");
				return;
			}
            nb_row_source = dt_source.Rows.Count;
            nb_row_waiting = nb_row_source;
            if (cell_nb_source != null) cell_nb_source.Value = nb_row_source;
			if (cell_nb_wait != null) cell_nb_wait.Value = nb_row_waiting;
			UpdateReportOptimized();

            // Création index pour destination (lookup O(1))
            var destinationLookup = CreateDestinationLookup(config.DestinationData, config.ChampsCle);

            // Traitement des lignes source par batch
            ProcessSourceDataOptimized(dt_source, destinationLookup, config);

            // Traitement des suppressions
            if (AllowDelete && destinationLookup.Count > 0)
            {
                // Only with AllowDelete; the rows passed are those left in the lookup after every
                // source row was compared.
                ProcessDeletionsOptimized(destinationLookup.Values, config.DestinationTable);
            }

            dt_source?.Dispose();
            UpdateSyncStep(SyncStep.Completed);
        }

        /// <summary>
        /// Traitement optimisé pour synchronisation temporelle (par périodes)
        /// </summary>
        private void ProcessTemporalSyncOptimized(SyncConfig config)
        {
            // Création d'un lookup global de la destination
            var destinationLookup = CreateDestinationLookup(config.DestinationData, config.ChampsCle);

            // Traitement par périodes optimisé
            DateTime datefrom = new DateTime(2016, 1, 1);
            // Periods run one year at a time from a fixed start year: each new period begins the
            // day after the previous end and ends one year after it, the last one cut at today.
            // The source query receives each period as @datefrom and @dateto.
            DateTime dateto = new DateTime(2016, 12, 31);
            DateTime limit = DateTime.Today;

            nb_row_source = 0;
            // When a period's load fails, its destination rows stay in the lookup, so no row is
            // deleted.
            bool loadFailed = false;

            // The loop stops once a period would start after today; the capped last period ends on
            // today itself.
            while (datefrom < limit)
            {
                try
                {
                    periode = $"Du :{datefrom:yyyy-M-d} au {dateto:yyyy-M-d}";
                    UpdateSyncStep(SyncStep.LoadingSourcePeriod, periode);

                    // Paramètres SQL pour la période
                    SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@datefrom", datefrom),
                        new SqlParameter("@dateto", dateto)
                    };

                    DataTable dt_periode = LoadDataTableWithParams(config.SourceQuery, 
                        config.SourceConnectionString, parameters);
                    
                    // A null table marks a failed load; an empty table just skips the period.
                    loadFailed |= dt_periode == null;
                    if (dt_periode != null && dt_periode.Rows.Count > 0)
                    {
                        nb_row_source += dt_periode.Rows.Count;
                        // nb_row_waiting covers only the current period, while nb_row_source keeps
                        // the total.
                        nb_row_waiting = dt_periode.Rows.Count;
                        if (cell_nb_source != null) cell_nb_source.Value = nb_row_source;
                        if (cell_nb_wait != null) cell_nb_wait.Value = nb_row_waiting;
                        if (cell_status != null) cell_status.Value = $"Load {periode}";
                        
                        // The period's rows then go through the shared lookup, so a destination
                        // row matched in one period cannot be matched again, and a repeated key in
                        // a later period is inserted as new.
                        UpdateReportOptimized();

                        // Traitement par batch de la période
                        ProcessSourceDataOptimized(dt_periode, destinationLookup, config);
                    }
                    
                    dt_periode?.Dispose();
                }
                catch (Exception ex)
                {
                    // Any exception in a period also blocks the final deletions; the loop moves on
                    // to the next period.
                    loadFailed = true;
                    if (debug)
                        Console.WriteLine($"Erreur période {datefrom:yyyy-MM-dd}: {ex.Message}");
                    // Continuer avec les autres périodes
                }

                // Période suivante
                datefrom = dateto.AddDays(1);
                // Example: a period ending on the last day of a year is followed by one covering
                // the whole next year.
                dateto = dateto.AddYears(1);
                
                if (dateto > limit)
                    dateto = limit;
            }

            // Traitement final des suppressions
            if (AllowDelete && !loadFailed && destinationLookup.Count > 0)
            {
                // Deletion waits until every period is done, because a destination row may match a
                // source row of any period.
                ProcessDeletionsOptimized(destinationLookup.Values, config.DestinationTable);
            }

            UpdateSyncStep(SyncStep.Completed);
        }

        /// <summary>
        /// Suppression optimisée d'une ligne perdue
        /// </summary>
        private void DeleteLostOptimized(DataRow row, string destinationTable)
        {
            DeleteLost(row, destinationTable);
        }

        /// <summary>
        /// Reads the table's PRIMARY KEY columns, which can differ from the unique-key columns used
        /// for matching, then deletes the destination row whose primary-key values equal those of
        /// row.
        /// </summary>
        public void DeleteLost(DataRow row, string destination_table)
        {
            List<string> ChampsCle = new List<string>();

            string sqlscriptcle = @"
select 
	COLUMN_NAME
from information_schema.table_constraints TC
inner join information_schema.constraint_column_usage CC on TC.Constraint_Name = CC.Constraint_Name
where
	CONSTRAINT_TYPE = 'PRIMARY KEY'
	and TC.TABLE_SCHEMA = 'External'
	and TC.TABLE_NAME = @TableName
";
            ClassSqlHelper sqlKeys = new ClassSqlHelper();
            SqlParameter[] keyParameters = new SqlParameter[] { new SqlParameter("@TableName", destination_table) };
            // The primary-key columns are queried again for every row deleted.
            using (SqlDataReader rsc = sqlKeys.ExecuteReader(StaticVar.sqlConnectionString, sqlscriptcle, CommandType.Text, keyParameters))

            {
                while (rsc.Read())
                {
                    ChampsCle.Add(rsc["COLUMN_NAME"].ToString());
                }
            }

            List<SqlParameter> filterParameters = new List<SqlParameter>();
            string Filter = FilterExpression(row, ChampsCle, filterParameters);

            // Only the table name is concatenated; key values go through the @keyN parameters
            // built by FilterExpression.
            string sqlscriptdelete = "delete from [External]." + destination_table + " where " + Filter;
            ClassSqlHelper sqlDelete = new ClassSqlHelper();
            sqlDelete.debug = debug;
            using (var reader = sqlDelete.ExecuteReader(StaticVar.sqlConnectionString, sqlscriptdelete, CommandType.Text, filterParameters.ToArray()))

            {
                string error = sqlDelete.error;

                // A non-empty sqlDelete.error counts the row as an error instead of a deletion;
                // the logged message is then the word DELETE, and the logged parameters are the
                // statement text, which holds parameter names rather than key values.
                if (sqlDelete.error != "")
                {
                    nb_row_error++;
                    error = "DELETE";
                }
                else
                {
                    // on met a jour le log total
                    nb_row_deleted++;
                }

                if (sqlDelete.error != "")
                {
                    string sqlscripterror =
                        "insert into [Spy].[SyncErrors] ([SyncTableId],[Parameters],[ErrorMessage]) values(@log_id,@log_params,@log_error)";

                    ClassSqlHelper sqlErrorLog = new ClassSqlHelper();
                    List<SqlParameter> insertParameters = new List<SqlParameter>();
                    insertParameters.Add(new SqlParameter("@log_id", id_log));
                    insertParameters.Add(new SqlParameter("@log_params", sqlscriptdelete));
                    insertParameters.Add(new SqlParameter("@log_error", error));
                    using (var readererror = sqlErrorLog.ExecuteReader(StaticVar.sqlConnectionString,
                               sqlscripterror, CommandType.Text, insertParameters.ToArray()))
                    {
                    }
                }
            }
        }

        string FilterExpression(DataRow row, List<string> ChampsCle, List<SqlParameter> parameters)
        {
            string output = "";
            string separator = "";
            foreach (string item in ChampsCle)
            {
                try
                {
                    // A key column absent from row makes the indexer throw; the catch skips it, so
                    // it adds no condition and no parameter.
                    object champ = row[item];
                    string paramName = "@key" + parameters.Count;
                    parameters.Add(new SqlParameter(paramName, champ));

                    output += separator + item + " = " + paramName;
                    separator = " and ";
                }
                catch
                {
                    // champ non trouve....
                }
            }


            return output;
        }
    }
}
