using System.Drawing;
using System.Windows.Forms;

namespace ktox.Views
{
	/// <summary>
	/// Edits the given settings in place; the caller saves them when the dialog ends with OK.
	/// </summary>
	public class SettingsForm : Dialog
	{
		public SettingsForm(Settings settings) : base("Settings", new PropertyGrid { SelectedObject = settings })
		{
			ClientSize = new Size(400, 300);
		}
	}
}
