/*
 * Starts the WinForms application on an STA thread, showing MainForm.
 */
using System;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms;

internal static class Program
{
	[STAThread]
	static void Main()
	{
		ApplicationConfiguration.Initialize();
		Application.Run(new MainForm());
	}
}
