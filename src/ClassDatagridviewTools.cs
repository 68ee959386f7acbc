/*
 * Binds a BindingSource to a DataGridView after clearing its columns and rows, then styles columns
 * from the value types found in the first row. Decimal columns get an N format with the requested
 * number of decimals. The advanced variant also right-aligns decimal and integer columns and
 * swallows every failure, while the plain variant lets clear and bind errors escape.
 */
using System;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
	#region 4. CLASSE UTILISÉE UNIQUEMENT POUR DATAGRIDVIEW

	internal class ClassDatagridviewTools
    {

        public void bindingsource_to_advanceddatagridview(DataGridView dataGridView, BindingSource grille, int dec = 2)
        {
            try
            {
                dataGridView.Columns.Clear();
            }
            catch { }
            try
            {
                dataGridView.Rows.Clear();
            }
            catch { }
           
            try
            {
               dataGridView.DataSource = grille;
            }
            catch
            {
                return;
            }

            try
            {
                // Types are read from the first row only, and a null cell leaves its column
                // unstyled. An empty grid makes Rows[0] throw, and the catch absorbs that.
                foreach (DataGridViewCell c in dataGridView.Rows[0].Cells)
                {

                    if (c.Value != null)
                    {
                        string type = c.Value.GetType().Name;
                        if (type == "Decimal")
                        {
                            // E.g. dec = 2 gives format "N2": two decimals with group separators.
                            dataGridView.Columns[c.ColumnIndex].DefaultCellStyle.Format = "N" + dec.ToString();
                        }
                        if (type == "Decimal" || type == "Int" || type == "Int32")
                        {
                            dataGridView.Columns[c.ColumnIndex].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                    }

                }

            }
            catch
            {
            }
        }
        public void bindingsource_to_datagridview(DataGridView dataGridView, BindingSource grille, int dec = 2)
        {
            // A bound grid refuses Rows.Clear, so the previous source is let go first.
            dataGridView.DataSource = null;
            dataGridView.Columns.Clear();
            dataGridView.Rows.Clear();
            dataGridView.DataSource = grille;

            try
            {
                foreach (DataGridViewCell c in dataGridView.Rows[0].Cells)
                {

                    if (c.Value != null)
                    {
                        string type = c.Value.GetType().Name;
                        if (type == "Decimal")
                        {
                            dataGridView.Columns[c.ColumnIndex].DefaultCellStyle.Format = "N" + dec.ToString();
                        }
                    }

                }

            }
            catch
            {
            }
        }

    }

    #endregion
}
