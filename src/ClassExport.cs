/*
 * Writes data out through save dialogs. A DataTable becomes a one-sheet Excel workbook, built with
 * ClosedXML and then opened through the shell, and a text becomes a .sql file. Both methods share
 * the public FileName field as the suggested or target name. Errors while building the workbook
 * are shown to the user; writing the SQL file has no handler, so its errors reach the caller.
 */
using ClosedXML.Excel;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region EG_EXPORT*******************************************************************************

    internal class ClassExport
    {
        /// <summary>
        /// When empty, the Excel export suggests the table's name instead; TextToSQLFile always
        /// uses this value as is.
        /// </summary>
        public string FileName = "";

        public void datatable_to_xlsx(System.Data.DataTable dataTable)
        {
            string fullname;
            SaveFileDialog save_file_dialog = new SaveFileDialog();
            save_file_dialog.Filter = "Excel|*.xlsx";
            save_file_dialog.Title = "Enregistrer le fichier Excel sous";
            
            if (FileName == "")
            {
                save_file_dialog.FileName = dataTable.TableName;
            }
            else
            {
                try
                {
                    save_file_dialog.FileName = FileName;
                }
                catch { }
            }

            // Cancelling returns before anything is written or the cursor changes.
            if (save_file_dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;

            if (save_file_dialog.FileName != "")
            {
                fullname = save_file_dialog.FileName;
                try
                {
                    // The result is discarded, so this only probes the path, and any failure is
                    // ignored.
                    System.IO.Path.GetFullPath(save_file_dialog.FileName);
                }
                catch { }
            }
            else
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Vérifier si le fichier existe déjà
                if (File.Exists(fullname))
                {
                    // Tenter de le supprimer pour éviter l'erreur
                    File.Delete(fullname);
                }

                // Créer un nouveau fichier Excel avec ClosedXML
                using (var workbook = new XLWorkbook())
                {
                    // The sheet is named after the table; a name that ClosedXML rejects lands in
                    // the general catch below.
                    workbook.Worksheets.Add(dataTable, dataTable.TableName); // Ajouter la DataTable à une feuille
                    workbook.SaveAs(fullname); // Sauvegarder directement
                }

                Cursor.Current = Cursors.Default;

                // Ouvrir le fichier automatiquement
                if (File.Exists(fullname))
                {
                    // UseShellExecute makes the file open in its associated program instead of
                    // being started as an executable.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullname) { UseShellExecute = true });
                }
            }
            catch (IOException ioEx)
            {
                // An IOException, e.g. the old file still locked when deleted, gets its own
                // message. The cursor is reset on each error path because otherwise it only
                // returns to default after a successful save.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
                    $"Le fichier est déjà ouvert dans Excel ou utilisé par un autre programme.\n\n" +
                    $"Fermez le fichier et réessayez.\n\n" +
                    $"Erreur : {ioEx.Message}",
                    "Erreur d'accès au fichier",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
                    $"Une erreur est survenue lors de la création du fichier Excel.\n\n" +
                    $"Erreur : {ex.Message}",
                    "Erreur",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        public void TextToSQLFile(string text, string? folderPath = null)
        {
            string fullPath;

            // Without a folder, the user picks the full path in a dialog; with one, the file is
            // FileName inside that folder.
            if (folderPath == null)
            {
                SaveFileDialog save_file_dialog = new SaveFileDialog();
                save_file_dialog.Filter = "Sql|*.sql";
                save_file_dialog.Title = "Save an Sql File";

                try
                {
                    save_file_dialog.FileName = FileName;
                }
                catch { }

                if (save_file_dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;

                if (save_file_dialog.FileName != "")
                {
                    fullPath = save_file_dialog.FileName;
                    folderPath = System.IO.Path.GetFullPath(save_file_dialog.FileName);
                }
                else
                {
                    return;
                }
            }
            else
            {
                // E.g. folder "out" and FileName "x.sql" give "out\x.sql" on Windows.
                fullPath = System.IO.Path.Combine(folderPath, FileName);
            }

            // StreamWriter overwrites any existing file and writes UTF-8; WriteLine adds a
            // trailing newline.
            using (StreamWriter file = new StreamWriter(fullPath))
            {
                file.WriteLine(text);
            }
        }
    }

    #endregion
}
