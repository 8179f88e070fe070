using ktox.Targets;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ktox
{
	/// <summary>
	/// Shows the lines that the watcher reads, once a second; lines holding a keyword of the
	/// settings are coloured.
	/// </summary>
	public class MainForm : Form
	{
		private readonly RichTextBox _text = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
		private readonly Timer _timer = new Timer { Interval = 1000 };
		private AbstractWatcher _watcher;
		private Settings _settings;
		private string _path;

		public Encoding FileEncoding { get; set; }

		public string Path {
			get {
				return _path;
			}
			set {
				_path = value;
				_watcher = new FileWatcher(value, FileEncoding);
				Registries.InsertRecentFile(value, FileEncoding);
				Files.Add(value);
				Text = value;
			}
		}

		public MainForm()
		{
			Text = "ktox";
			ClientSize = new Size(800, 600);
			Controls.Add(_text);
			ApplySettings(Registries.GetSettings());
			_timer.Tick += (sender, e) => ShowLines();
			_timer.Start();
			// Program runs the message loop without a form, so closing this one ends it here.
			FormClosed += (sender, e) => Application.Exit();
		}

		private void ApplySettings(Settings settings)
		{
			_settings = settings;
			_text.Font = new Font(settings.Font, _text.Font.Size);
			Opacity = settings.OpacityValue;
		}

		private void ShowLines()
		{
			var lines = _watcher == null ? null : _watcher.Read();
			if (lines == null || lines.Count == 0) {
				return;
			}
			var keywords = _settings.HighlightKeywordArray;
			foreach (var line in lines) {
				_text.SelectionStart = _text.TextLength;
				_text.SelectionColor = keywords != null && keywords.Any(x => line.Contains(x)) ? _settings.HighlightColor : _text.ForeColor;
				_text.AppendText(line + "\n");
			}
			_text.SelectionStart = _text.TextLength;
			_text.ScrollToCaret();
		}
	}
}
