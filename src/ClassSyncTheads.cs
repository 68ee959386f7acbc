/*
 * Opens a FormSync window, built from id, type and debug, on its own background thread. It keeps
 * the window responsive by pumping messages until the form is closed or the token is cancelled.
 * Set the fields before run_office, because the new thread reads them.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region CLASS CLASSYNCTHREADS PROCESS*********************

    /// <summary>
    /// Gère la gestion des processus threads EG
    /// newfriend.officesoftware = 1
    /// newfriend.active = true;
    /// newfriend.run_office();
    /// </summary>
    internal class ClassSyncTheads
    {
        public ThreadCollection threadCollection;
        public int officesoftware;

        public bool active = false;

        public int type;

        public string id = "0";

        public bool debug = false;

        public CancellationToken CancellationToken { get; set; }

        public void run_office()
        {
            // Named after officesoftware and marked as background, so the thread does not keep the
            // process alive after the main thread ends.
            var syncThread = new Thread(() => { OpenFormSync(CancellationToken); }) { Name = officesoftware.ToString(), IsBackground = true };
            syncThread.Start();
        }

        public void OpenFormSync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var form = new FormSync(id, type, debug);

                if (!cancellationToken.IsCancellationRequested)
                {
                    form.Show();

                    // Polling with DoEvents serves as this thread's message loop; cancellation is
                    // noticed within about 100 ms.
                    while (!form.IsDisposed && !cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(100);
                        Application.DoEvents();
                    }
                    // Closing happens on the thread that created the form, as Windows Forms
                    // requires.
                    if (!form.IsDisposed) form.Close();
                }
            }
            catch (OperationCanceledException)
            {
                // Arrêt normal via CancellationToken
            }
            catch (ThreadInterruptedException)
            {
                // Arrêt normal via Thread.Interrupt
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur dans OpenFormSync: {ex.Message}");
            }
        }

    }

    #endregion
}
