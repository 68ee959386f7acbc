/*
 * Shows a query result in an editable grid, optionally above a header panel that turns a second
 * query's values into labels. The constructor does all the setup: it lays out the header labels,
 * loads the main query into a DataSet, and binds the table named FileName to the grid through a
 * BindingSource. It then wires the edit, validation and export handlers. The dataTable field is
 * shared: grid edits reach it through the binding, and the export reads it. When a stored
 * procedure name is given, changing a cell on a fully filled row can send that row's values to the
 * procedure after a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms
{
    public class FormList : Form
    {
        /// <summary>
        /// Replaced by the loader's result in the constructor, so this initial empty DataSet is
        /// never read.
        /// </summary>
        private DataSet dataSet = new DataSet();
        /// <summary>
        /// The table named FileName inside dataSet. It is bound to the grid and exported by
        /// B_excel_Click.
        /// </summary>
        private DataTable dataTable = null;
        private BindingSource bindingSource = null;
        private DataGridView dataGridResult = null;
        bool debug = false;
        /// <summary>
        /// Stays null when the constructor gets no procedure, and then the cell-change handler is
        /// never attached.
        /// </summary>
        private string Mystoredprocedure = null;
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// FileName is both the name the loader gives the table and the key read back from the
        /// DataSet. Only an empty sqlheader skips the header panel.
        /// </summary>
        public FormList(string title, string sqlheader, string sqlqueryscript, string connect, string FileName="Historique", string storedprocedure=null)
        {
            //Prépare l'ui
            InitializeComponent();

            //set le titre
            this.Text = title;
            //stored procedure pour valider la donnée lors d'une modification
            if(storedprocedure != null){
                Mystoredprocedure = storedprocedure;
            }

            // Running position of the next header label inside p_header. After the header, top
            // also sets where the result panel starts.
            int top = 10;
            int left = 10;

            //Affichage de l'entête
            if(sqlheader != ""){
                Panel p_header = new Panel();
                p_header.Anchor = (AnchorStyles.Top | AnchorStyles.Left| AnchorStyles.Right);
                p_header.Location = new System.Drawing.Point(10, 10);
                // Width comes from the client size set in InitializeComponent, which is why that
                // call comes first.
                p_header.Size = new System.Drawing.Size(this.Width-40, 100);
                p_header.BorderStyle = BorderStyle.FixedSingle;
                this.Controls.Add(p_header);

                ClassMssqlLoader headerLoader = new ClassMssqlLoader();
                // The DataTableCollection name indexer returns null when no table has that name,
                // and the check below covers that case.
                DataTable dt = headerLoader.sql_to_dataset("Header", sqlheader, connect).Tables["Header"];
                if (dt != null)
                {
                    // Each column of each row becomes one "Name : value" label, so a header query
                    // returning several rows repeats the column names in sequence.
                    foreach (DataRow dr in dt.Rows)
                    {
                        foreach (DataColumn column in dt.Columns)
                        {
                            Label headerLabel = new Label();
                            headerLabel.Location = new System.Drawing.Point(left, top);
                            string text = dr[column].ToString();
                            // Only values whose runtime type is Decimal get this format: digits
                            // grouped by three with spaces, and at most two decimals. DBNull is
                            // not Decimal, so it stays an empty string.
                            if (dr[column].GetType().Name == "Decimal")
                            {
                                text = string.Format("{0:### ### ### ###.##}", dr[column]);
                            }                                    
                            headerLabel.Text = column.ColumnName + " : " +  text;
                            headerLabel.AutoSize = true;
                            p_header.Controls.Add(headerLabel);

                            // Three labels fit per line. Starting at left 10, the labels go at 10,
                            // 230 and 450, then left reaches 670, which exceeds 640, so it resets
                            // to 10 and top moves down 20.
                            left += 220;
                            if (left > 640)
                            {
                                left = 10;
                                top += 20;
                            }
                            // The panel grows after every label so it covers the last line,
                            // including the empty line that follows a wrap.
                            p_header.Height = top + 20;
                        }
                    }
                }
            }

            //Affichage du résultat
            top += 40;
            Panel p_result = new Panel();
            p_result.Anchor=(AnchorStyles.Top | AnchorStyles.Bottom  | AnchorStyles.Left | AnchorStyles.Right);
            p_result.Location = new System.Drawing.Point(10, top);
            // Anchored on all four sides, so the grid area stretches with the form.
            p_result.Size = new System.Drawing.Size(this.Width-40, this.Height-top-50);
            p_result.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(p_result);

            Sections.ClassFormStandard cfs = new Sections.ClassFormStandard();
            dataGridResult = new DataGridView();
            cfs.AddDatagridView(10, p_result, dataGridResult, "detail", 40);
            // Stays read-only while the data loads and binds, and becomes editable only after
            // binding.
            dataGridResult.ReadOnly = true;

            Cursor.Current = Cursors.WaitCursor;

            ClassMssqlLoader resultLoader = new ClassMssqlLoader();
            // Uses the connect argument passed by the caller.
            dataSet = resultLoader.sql_to_dataset(FileName, sqlqueryscript, connect);
            dataTable = dataSet.Tables[FileName];

            bindingSource = new BindingSource();
            // The BindingSource sits between grid and table, so typed values and rows added
            // through the new-row line end up in dataTable.
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools gridTools = new ClassDatagridviewTools();
            gridTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, 2);

            //Cellules de renseignée
            dataGridResult.ReadOnly = false;
            // Lets users append rows. With a stored procedure attached, each new row is also
            // checked by the cell-change handler.
            dataGridResult.AllowUserToAddRows=true;
            // Mono's grid takes the row that entering the new-row line adds to the list for that
            // line itself (its last row), so ending a cell's edit there drops the row being typed.
            // Committing each edit to the table gives the new-row line back under it.
            dataGridResult.CellEndEdit += (sender, e) => bindingSource.EndEdit();

            //Permet l'aquisation sur un critère précis
            if(Mystoredprocedure != null){
                // Fires on every cell value change, not only when the user confirms a row.
                dataGridResult.CellValueChanged += new DataGridViewCellEventHandler(DataGridViewCellValueChanged);
            }
            
                       
            Cursor.Current = Cursors.Default;

            PictureBox B_excel = new PictureBox();
            cfs.AddExportTool(B_excel, p_result, dataGridResult);
            B_excel.Click += new EventHandler(B_excel_Click);
        }


        private void DataGridViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            bool empty = false;
            foreach (DataGridViewColumn col in dataGridResult.Columns){
                if(Convert.ToString(dataGridResult.Rows[e.RowIndex].Cells[col.Name].Value) == ""){
                    empty = true;
                }
            }
            
            // The confirmation dialog appears only once the row is fully filled. Answering No
            // leaves the typed values in dataTable without calling the procedure.
            if(empty == false && Mystoredprocedure != null && MessageBox.Show("Voullez vous confirmer la validation ?", "Attention", MessageBoxButtons.YesNo) == DialogResult.Yes){



                int index = e.RowIndex;

                var param = new List<SqlParameter>();
                foreach (DataGridViewColumn col in dataGridResult.Columns){
                    //Récupère le nom de la colonne
                    string column = "@" + col.Name;
                    //Récupère la valeur de la colonne
                    string val = dataGridResult.Rows[index].Cells[col.Name].Value.ToString();
                    //Ajoute le ciblage pour la requete sql qui va update la valeur
                    param.Add(new SqlParameter(column, val));
                }

                //Met à jour
                {
                    ClassSqlHelper ClassSqlHelper = new ClassSqlHelper();
                    ClassSqlHelper.debug = true;                    

                    // Uses the application-wide StaticVar connection string, not the connect
                    // argument. The reader is opened only to run the procedure and is disposed
                    // unread.
                    using (SqlDataReader reader = ClassSqlHelper.ExecuteReader(StaticVar.sqlConnectionString, Mystoredprocedure, CommandType.StoredProcedure, param.ToArray()))
                    {
                    }

                    this.Show();

                }
            }



            Cursor.Current = Cursors.Default;
            return;
        }


        /// <summary>
        /// This handler exports this window's dataTable. Edits made through the grid are written to
        /// that table by the binding source.
        /// </summary>
        private void B_excel_Click(object sender, EventArgs e)
        {
            //https://github.com/ClosedXML/ClosedXML/tree/main
            //https://github.com/ClosedXML/ClosedXML/wiki/Using-The-ClosedXML-API

            ClassExport ExportXLSX = new ClassExport();
            // Exports dataTable, so rows added or edited in the grid are included.
            ExportXLSX.datatable_to_xlsx(dataTable);

            return;
        }
        

        private void FormList_Load(object sender, EventArgs e)
        {
            // Set once the grid has its handle: Mono's grid fails to size its columns when it
            // binds them at handle creation with this mode and the new-row line.
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must run before the constructor reads Width and Height, because the panel sizes are
        /// computed from the 1677×854 client size set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1677, 854);
            this.MinimumSize = new System.Drawing.Size(750, 400);
            this.Name = "FormList";
            this.Text = "Détail bordereau";
            this.Load += new EventHandler(this.FormList_Load);
            this.ResumeLayout(false);
        }
    }
}
