/*
 * Base for modal dialogs: the content fills the form above a bottom row holding OK and Cancel.
 * Each button sets DialogResult, so ShowDialog returns it, and Enter and Escape press them.
 */
using System.Windows.Forms;

namespace ktox.Views
{
	/// <summary>
	/// A dialog with OK and Cancel buttons below its content.
	/// </summary>
	public class Dialog : Form
	{
		protected Dialog(string text, Control content)
		{
			Text = text;
			StartPosition = FormStartPosition.CenterScreen;
			content.Dock = DockStyle.Fill;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			// With right-to-left flow, the first control added, Cancel, sits at the right edge and
			// OK sits to its left.
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			Controls.Add(content);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
