using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region MSSQL LOADER****************************************

    /// <summary>
    /// Fonctions :
    /// eg_combo_load_sql(*combo, sql_query_script, connectionstring)
    /// sql_to_dataset(tablename, sql_query_script, connectionstring) 
    /// </summary>
    internal class ClassMssqlLoader
    {
        /// <summary>
        /// When true, errors show the full exception text instead of the message only.
        /// </summary>
        public bool debug = false;

        /// <summary>
        /// Any failure, a malformed connection string included, returns false. Only SQL errors are
        /// shown, and only in debug.
        /// </summary>
        public bool TestSqlConnection(string connect)
        {
            bool isConnected = false;

            try
            {
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    try
                    {
                        conn.Open();
                        if (conn.State == System.Data.ConnectionState.Open)
                        {
                            isConnected = true;
                        }
                        else
                        {
                            isConnected = false;
                        }
                    }
                    catch (SqlException ex)
                    {
                        if(debug) MessageBox.Show(ex.ToString());
                        isConnected = false;
                    }
                }
            }
            catch
            {
                isConnected = false;
            }

            return isConnected;
        }

        /// <summary>  
        /// ****   versep    requete sql recueillie dans la combobox **input 
        /// <param name="nomducombo">combobox nom**input</param>
        /// <param name="sqlqueryscript">requete sql**Input</param>
        /// <param name="connect">connectionstring**Input</param>
        /// </summary>
        public void eg_combo_load_sql(ComboBox nomducombo, string sqlqueryscript, string connect)
        {
            // The query must return the columns CODE and VALUE. The "%" wildcard always comes
            // first, so index 0 exists even when the query fails or returns no rows.
            nomducombo.Items.Clear();
            nomducombo.Items.Add(new ClassComboItems("%", "TOUTES LES VALEURS"));

            if (sqlqueryscript != "" && sqlqueryscript != null)
            {
                using (SqlConnection myconn = new SqlConnection(connect))
                {
                    try
                    {
                        myconn.Open();

                        using (SqlCommand Dcommand = new SqlCommand(sqlqueryscript, myconn))
                        {
                            // 0 means no time limit. The calling thread, usually the UI, waits
                            // until the query ends.
                            Dcommand.CommandTimeout = 0;
                            using (SqlDataReader data = Dcommand.ExecuteReader())
                            {
                                while (data.Read())
                                {
                                    // A NULL reads as an empty string. A missing CODE or VALUE
                                    // column throws IndexOutOfRangeException, which the
                                    // SqlException catch does not take.
                                    nomducombo.Items.Add(new ClassComboItems(data["CODE"].ToString(), data["VALUE"].ToString()));
                                }
                            }
                            myconn.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(debug ? ex.ToString() : ex.Message);
                    }               

                }
            }
            // Selecting the wildcard raises SelectedIndexChanged.
            nomducombo.SelectedIndex = 0;
        }

        /// <summary>
        /// On an SQL error, including a failed Open, the message is shown and an empty or partly
        /// filled DataSet is returned; the caller gets no exception.
        /// </summary>
        public DataSet sql_to_dataset(string tablename, string sqlquery, string connect)
        {
            // Initialize new data set
            DataSet data_set_temp = new DataSet();

            // Specify a connection string.
            using (SqlConnection conn = new SqlConnection(connect))
            {
                // Create a SqlCommand
                using (SqlCommand selectCommand = new SqlCommand(sqlquery, conn))
                {
                    // 0 means the query may run without a time limit.
                    selectCommand.CommandTimeout = 0;

                    try
                    {
                        // Open the connection.
                        conn.Open();

                        // 1. Instantiate a new DataAdapter.
                        SqlDataAdapter da = new SqlDataAdapter(selectCommand);
                        // 2. Instantiate a new command builder
                        SqlCommandBuilder cb = new SqlCommandBuilder(da);
                        // 3. adds rows in the dataset "data_set_temp"
                        da.Fill(data_set_temp, tablename);
                        // Close the connection.
                        conn.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(debug ? ex.ToString() : ex.Message);
                    }

                }
            }
            return data_set_temp;
        }

        /// <summary>  
        /// ****   Get Dataset from SQL query  
        /// <param name="tablename">nom de la table**input</param>
        /// <param name="sqlquery">requete sql**Input</param>
        /// <param name="connect">connectionstring**Input</param>
        /// </summary>
        public DataSet sql_to_dataset_with_params(string tablename, string sqlquery, string connect, SqlParameter[] parameters, CommandType commandType = CommandType.Text)
        {
            // Initialize new data set
            DataSet data_set_temp = new DataSet();

            // Specify a connection string.
            using (SqlConnection conn = new SqlConnection(connect))
            {
                // Create a SqlCommand
                using (SqlCommand selectCommand = new SqlCommand(sqlquery, conn))
                {
                    selectCommand.CommandTimeout = 0;
                    // With StoredProcedure, sqlquery holds the procedure name.
                    selectCommand.CommandType = commandType; // Ajout du type de commande

                    // Ajout des paramètres
                    if (parameters != null)
                    {
                        // A SqlParameter can belong to only one collection. Passing the same
                        // objects to a second call throws ArgumentException.
                        selectCommand.Parameters.AddRange(parameters);
                    }

                    try
                    {
                        // Open the connection.
                        conn.Open();

                        // 1. Instantiate a new DataAdapter.
                        SqlDataAdapter da = new SqlDataAdapter(selectCommand);
                        // 2. Instantiate a new command builder
                        SqlCommandBuilder cb = new SqlCommandBuilder(da);
                        // 3. adds rows in the dataset "data_set_temp"
                        da.Fill(data_set_temp, tablename);
                        // Close the connection.
                        conn.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(debug ? ex.ToString() : ex.Message);
                    }

                }
            }
            return data_set_temp;
        }

        /// <summary>  
        /// ****   versep    requete sql recueillie dans la listbox **input 
        /// <param name="nomdulistbox">listbox nom**input</param>
        /// <param name="sqlqueryscript">requete sql**Input</param>
        /// <param name="connect">connectionstring**Input</param>
        /// </summary>   
        public void eg_listbox_load_sql(Control nomdulistbox, string sqlqueryscript, string connect)
        {
            // CheckedListBox derives from ListBox, so it must be tested first. Any other control
            // is left untouched.
            if (nomdulistbox is CheckedListBox)
            {
                CheckedListBox listBox = (CheckedListBox)nomdulistbox;              

                listBox.Items.Clear();
                listBox.Items.Add(new ClassComboItems("%", "TOUTES LES VALEURS"));

                if (sqlqueryscript != "" && sqlqueryscript != null)
                {
                    using (SqlConnection myconn = new SqlConnection(connect))
                    {
                        try
                        {
                            myconn.Open();

                            using (SqlCommand Dcommand = new SqlCommand(sqlqueryscript, myconn))
                            {
                                Dcommand.CommandTimeout = 0;

                                using (SqlDataReader data = Dcommand.ExecuteReader())
                                {
                                    while (data.Read())
                                    {
                                        listBox.Items.Add(new ClassComboItems(data["CODE"].ToString(), data["VALUE"].ToString()));
                                    }
                                }
                                myconn.Close();
                            }
                        }
                        catch (SqlException ex)
                        {
                            MessageBox.Show(debug ? ex.ToString() : ex.Message);
                        }

                    }
                }

                // Same wildcard-first layout as the combo loader, so index 0 always exists.
                listBox.SelectedIndex = 0;
                return;
            }

            if (nomdulistbox is ListBox)
            {
                ListBox listbox = (ListBox)nomdulistbox;

                listbox.Items.Clear();
                listbox.Items.Add(new ClassComboItems("%", "TOUTES LES VALEURS"));

                if (sqlqueryscript != "" && sqlqueryscript != null)
                {
                    using (SqlConnection myconn = new SqlConnection(connect))
                    {
                        try
                        {
                            myconn.Open();
                            using (SqlCommand Dcommand = new SqlCommand(sqlqueryscript, myconn))
                            {
                                Dcommand.CommandTimeout = 0;

                                using (SqlDataReader data = Dcommand.ExecuteReader())
                                {
                                    while (data.Read())
                                    {
                                        listbox.Items.Add(new ClassComboItems(data["CODE"].ToString(), data["VALUE"].ToString()));
                                    }
                                }
                            }
                            myconn.Close();
                        }

                        catch (SqlException ex)
                        {
                            MessageBox.Show(debug ? ex.ToString() : ex.Message);
                        }
                    }
                }

                listbox.SelectedIndex = 0;
            }
        }

        /// <summary>  
        /// ****   versep    requete sql recueillie dans la combobox de la grille **input 
        /// <param name="comboBoxColumn">combobox nom**input</param>
        /// <param name="sqlqueryscript">requete sql**Input</param>
        /// <param name="connect">connectionstring**Input</param>
        /// <param name="keycolumn">colonne clé**Input</param>
        /// </summary>   
        public void eg_datagridcombo_load_sql(DataGridViewComboBoxColumn comboBoxColumn, string sqlqueryscript, string connect, DataGridViewColumn keycolumn, List<KeyValuePair<string, string>> comboItems = null)
        {
            // A supplied list gets no blank item and is extended in place with the query rows.
            // Passing the same list twice duplicates those rows.
            if (comboItems == null)
            {
                comboItems = new List<KeyValuePair<string, string>>();
                // An empty name, not null: Mono's combo shows the pair itself for a null name.
                comboItems.Add(new KeyValuePair<string, string>("", ""));
            }

            // Unlike the other loaders, an empty query is not skipped here.
            using (SqlConnection myconn = new SqlConnection(connect))
            {
                try
                {
                    myconn.Open();
                    using (SqlCommand Dcommand = new SqlCommand(sqlqueryscript, myconn))
                    {
                        Dcommand.CommandTimeout = 0;

                        using (SqlDataReader data = Dcommand.ExecuteReader())
                        {

                            while (data.Read())
                            {
                                // Keys and names are kept as strings, and ClassKeyComboBoxCell
                                // compares cell values through ToString.
                                comboItems.Add(new KeyValuePair<string, string>(data["CODE"].ToString(), data["VALUE"].ToString()));
                            }
                        }
                    }

                    myconn.Close();
                }

                catch (SqlException ex)
                {
                    MessageBox.Show(debug ? ex.ToString() : ex.Message);
                }
            }

            // Mono 6.8 sets these on the column's template cell only, not on the cells of the rows
            // already in the grid, and its cells neither show nor read a value through them: the
            // column leaves the grid while it takes a ClassKeyComboBoxCell template, and comes back
            // at its place with a copy of it in every row (Mono inserts a cell set by index).
            DataGridView grid = comboBoxColumn.DataGridView;
            // Index is -1 for a column outside any grid. Grid is then null, and both Remove and
            // Insert are skipped.
            int index = comboBoxColumn.Index;
            grid?.Columns.Remove(comboBoxColumn);
            comboBoxColumn.CellTemplate = new ClassKeyComboBoxCell();
            comboBoxColumn.DataSource = comboItems;
            // These are the property names of KeyValuePair.
            comboBoxColumn.ValueMember = "Key";
            comboBoxColumn.DisplayMember = "Value";
            grid?.Columns.Insert(index, comboBoxColumn);

            comboBoxColumn.ReadOnly = false;
        }
    }

    /// <summary>
    /// Combo cell of eg_datagridcombo_load_sql: shows the name of its value's item, reads the
    /// chosen name back as that item's key and opens on its own item, as .NET's cell already
    /// does and Mono 6.8's does not.
    /// </summary>
    internal class ClassKeyComboBoxCell : DataGridViewComboBoxCell
    {
        /// <summary>
        /// Any other DataSource type gives an empty list, and the overrides then fall back to the
        /// base behaviour.
        /// </summary>
        private List<KeyValuePair<string, string>> Pairs => DataSource as List<KeyValuePair<string, string>> ?? new List<KeyValuePair<string, string>>();

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            object shown = base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            KeyValuePair<string, string> item = Pairs.FirstOrDefault(i => i.Key == value?.ToString());
            // The name replaces the shown text only when base formatting returned the raw value
            // itself. With the pair ("7", "Paris"), the value "7" shows "Paris"; a value with no
            // pair shows what base gave. A default pair has a null Key, which marks no match.
            return item.Key != null && Equals(shown, value) ? item.Value : shown;
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            object value = base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
            // A value that is already a key is kept. Otherwise a matching name maps back to its
            // key ("Paris" gives "7"), and unknown text passes through. A key wins over an equal
            // name.
            if (Pairs.Any(i => i.Key == value?.ToString())) return value;
            KeyValuePair<string, string> item = Pairs.FirstOrDefault(i => i.Value == value?.ToString());
            return item.Key ?? value;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            object value = GetValue(rowIndex);
            // Runs after base setup so the list opens on the cell's own item. A null value keeps
            // the selection base made.
            if (DataGridView.EditingControl is ComboBox combo && value != null) combo.SelectedValue = value;
        }
    }

    #endregion 
}
