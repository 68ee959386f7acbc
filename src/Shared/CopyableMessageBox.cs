/*
 * Shows a message in a modal, read-only, scrollable text box, so the text can be selected and
 * copied, unlike a standard message box.
 */
namespace LanneVia.Sync.WinForms.Shared;

public static class CopyableMessageBox
{
	public static void Show(string message, string title)
	{
		using (var form = new Form())
		{
			form.Text = title;
			form.StartPosition = FormStartPosition.CenterParent;
			form.Width = 800;   // makes it wider
			form.Height = 600;

			TextBox txtBox = new TextBox
			{
				Dock = DockStyle.Fill,
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				Font = new Font("Consolas", 10, FontStyle.Regular, GraphicsUnit.Point, 0), // mono-spaced looks nicer for logs
				Text = message
			};

			Button btnOk = new Button
			{
				Text = "OK",
				Dock = DockStyle.Bottom,
				DialogResult = DialogResult.OK
			};

			// The button is added after the fill text box, so it takes the bottom edge first and
			// the text box fills the rest.
			form.Controls.Add(txtBox);
			form.Controls.Add(btnOk);
			form.CancelButton = btnOk; // ESC closes

			// The using block disposes the form once the dialog closes.
			form.ShowDialog();
		}
	}
}
