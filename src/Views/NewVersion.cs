using System.Drawing;
using System.Windows.Forms;

namespace ktox.Views
{
	/// <summary>
	/// Tells that a newer version is out; OK means the download page is to be opened.
	/// </summary>
	public class NewVersion : Dialog
	{
		private readonly Label _label;

		public string Version { get; set; }

		public NewVersion() : this(new Label { TextAlign = ContentAlignment.MiddleCenter })
		{
		}

		private NewVersion(Label label) : base("New version", label)
		{
			_label = label;
			ClientSize = new Size(320, 100);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			_label.Text = string.Format("Version {0} is out. Open the download page?", Version);
		}
	}
}
