namespace LanneVia.Sync.WinForms.Tests
{
    /// <summary>
    /// Drives the program's windows as a user would: opens the main window, answers modal
    /// dialogs while an action runs.
    /// </summary>
    static class Ui
    {
        public static MainForm OpenMainForm()
        {
            StaticVar.tabpageActive = null;
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs action; each modal window that opens meanwhile is handed to answer, which closes it.
        /// </summary>
        public static void Answering(Action action, Action<Form> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    answer(f);
                }
            };
            timer.Start();
            try { action(); } finally { timer.Stop(); }
        }

        /// <summary>
        /// Clicks the button of that text in a modal window (a message box's "Yes", "OK").
        /// </summary>
        public static void Click(Form form, string text)
        {
            All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }
    }
}
