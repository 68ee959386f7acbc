using System.Drawing;
using System.Data;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms.Tests
{
    /// <summary>
    /// Drives the program as a user would: opens the main window and a module's screen, answers
    /// the modal windows (message boxes, file dialogs) that open while an action runs, and reads
    /// the database the program writes.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Under Mono the test host's settings come from its own exe config, not from the
        /// program's App.config that the test assembly carries; this hands the program that
        /// setting as it would read it.
        /// </summary>
        static Ui()
        {
            var builder = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings["LanneVia.Sync.WinForms.Properties.Settings.ProdSqlString"].ConnectionString);
            // tests/run.sh may start the stand-in on another port of this machine.
            builder.DataSource = "127.0.0.1," + (Environment.GetEnvironmentVariable("LANNEVIA_TEST_PORT") ?? "1433");
            StaticVar.sqlConnectionString = builder.ConnectionString;
            // Mono's WindowsFormsSynchronizationContext posts through one control made on the thread
            // that first uses the class; made here, on the tests' thread, before a test opens FormSync
            // on the synchronisation's own thread (the program makes MainForm first on its UI thread).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
        }

        public static string ConnectionString => StaticVar.sqlConnectionString;

        public static MainForm OpenMainForm()
        {
            StaticVar.tabpageActive = null;
            // The UI thread's context, as Application.Run gives the program, in place of xunit's:
            // an async handler's continuation (the employee import) then comes back to this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Clicks the home button of a module, then the leaf node of that text in its tree (a group
        /// may bear the same text); returns the page the screen was built in.
        /// </summary>
        public static TabPage OpenScreen(string module, string node)
        {
            TabPage home = MainForm.tabControl.TabPages[0];
            // A button of a hidden page does not click under Mono: back to the home tab first.
            MainForm.tabControl.SelectedTab = home;
            All(home).OfType<Button>().First(b => b.Text == module).PerformClick();
            TreeView tree = StaticVar.tabpageActive.Controls.OfType<TreeView>().First();
            ClickNode(tree, Nodes(tree.Nodes).First(n => n.Text == node && n.Nodes.Count == 0), MouseButtons.Left);
            return StaticVar.tabpageActive;
        }

        /// <summary>
        /// Clicks a node of the tree with that mouse button.
        /// </summary>
        public static void ClickNode(TreeView tree, TreeNode node, MouseButtons button)
        {
            MethodInfo click = typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
            click.Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, button, 1, 0, 0) });
            Application.DoEvents();
        }

        /// <summary>
        /// Runs action; each modal window that opens meanwhile is handed to answer, which closes
        /// it. Returns the texts of the windows answered.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> answer)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    seen.Add(f.Text + ": " + (Message(f) ?? string.Join(" ", All(f).OfType<Label>().Select(l => l.Text))));
                    answer(f);
                }
            };
            timer.Start();
            try { action(); } finally { timer.Stop(); }
            return seen;
        }

        /// <summary>
        /// Clicks the button of that text in a window (a message box's "Yes", "OK").
        /// </summary>
        public static void Click(Form form, string text)
        {
            All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        /// <summary>
        /// Answers a save or open dialog with that file, a folder dialog with that folder, any other
        /// window with its "OK", "Yes" or "Oui" button.
        /// </summary>
        public static void Choose(Form form, string path)
        {
            // Mono's common dialogs are forms whose field "owner" is the dialog object.
            object dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
            if (dialog is FolderBrowserDialog folder)
            {
                folder.SelectedPath = path;
                Click(form, "OK");
            }
            else if (dialog is FileDialog file)
            {
                // Closed with OK as its Save / Open button does, without the file view's checks
                // (they raced with the view still filling itself).
                file.FileName = path;
                typeof(FileDialog).GetField("disable_form_closed_event", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(file, true);
                form.DialogResult = DialogResult.OK;
            }
            else
            {
                All(form).OfType<Button>().First(b => new[] { "OK", "Yes", "Oui" }.Contains(b.Text.Replace("&", ""))).PerformClick();
            }
        }

        /// <summary>
        /// The text of a message box: Mono's MessageBoxForm draws it, no Label holds it.
        /// </summary>
        public static string Message(Form form)
        {
            return (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
        }

        /// <summary>
        /// Right-clicks a cell of the grid's row, then clicks that item of the context menu the
        /// right-click opened (found among Mono's tool strips).
        /// </summary>
        public static void RightClick(DataGridView grid, int row, string item)
        {
            var mouse = new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0);
            typeof(DataGridView).GetMethod("OnCellMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(0, row, 0, 0, mouse) });
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            ContextMenuStrip menu = strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible);
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
            menu.Close();
        }

        /// <summary>
        /// Enters the row's combo cell, picks the item of that name in the cell's editing control
        /// and ends the edit, as a user does; fails when the list does not hold that name.
        /// </summary>
        public static void Pick(DataGridView grid, DataGridViewRow row, string combo, string name)
        {
            grid.CurrentCell = row.Cells[combo];
            // As a click on the cell does, also when it is already the current cell.
            grid.BeginEdit(false);
            var box = (ComboBox)grid.EditingControl;
            box.SelectedItem = box.Items.Cast<KeyValuePair<string, string>>().First(i => i.Value == name);
            grid.EndEdit();
        }

        /// <summary>
        /// Where a control takes the messages of the keyboard and the mouse.
        /// </summary>
        static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Types the text into the control as the keyboard does: key down, character and key up
        /// messages, each sent to the control or to its child that has the focus (a grid's cell
        /// editor) and first offered to its key preprocessing ("\t" Tab, "\r" Enter).
        /// </summary>
        public static void Type(Control control, string text)
        {
            foreach (char c in text)
            {
                Keys key = c == '\t' ? Keys.Tab : c == '\r' ? Keys.Enter : c == ' ' ? Keys.Space : (Keys)char.ToUpperInvariant(c);
                foreach (var (msg, param) in new[] { (0x100, (int)key), (0x102, (int)c), (0x101, (int)key) })
                {
                    if (msg == 0x102 && char.IsControl(c)) continue;
                    Send(control, msg, param);
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Presses a key that types no character (F5) in the control, as Type does.
        /// </summary>
        public static void Press(Control control, Keys key)
        {
            Send(control, 0x100, (int)key);
            Send(control, 0x101, (int)key);
            Application.DoEvents();
        }

        static void Send(Control control, int msg, int param)
        {
            Control focused = All(control).FirstOrDefault(f => f.Focused) ?? control;
            var m = System.Windows.Forms.Message.Create(focused.Handle, msg, (IntPtr)param, IntPtr.Zero);
            if (!focused.PreProcessMessage(ref m)) WndProc.Invoke(focused, new object[] { m });
        }

        /// <summary>
        /// Clicks a grid cell as the mouse does: button down and up at its middle.
        /// </summary>
        public static void ClickCell(DataGridView grid, int column, int row)
        {
            Rectangle r = grid.GetCellDisplayRectangle(column, row, false);
            IntPtr at = (IntPtr)((r.Top + r.Height / 2) << 16 | (r.Left + r.Width / 2));
            foreach (int msg in new[] { 0x201, 0x202 })
                WndProc.Invoke(grid, new object[] { System.Windows.Forms.Message.Create(grid.Handle, msg, msg == 0x201 ? (IntPtr)1 : IntPtr.Zero, at) });
            Application.DoEvents();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }

        public static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode child in Nodes(n.Nodes)) yield return child;
            }
        }

        /// <summary>
        /// The rows of a query on the program's database (or another database of the stand-in).
        /// </summary>
        public static DataTable Query(string sql, string database = null)
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            if (database != null) builder.InitialCatalog = database;
            using var adapter = new SqlDataAdapter(sql, builder.ConnectionString);
            var table = new DataTable();
            adapter.Fill(table);
            return table;
        }
    }
}
