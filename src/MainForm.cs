/*
 * Polls a watcher once a second and appends the lines it returns to a read-only rich text box,
 * colouring any line that contains a keyword from the settings. The File menu switches what is
 * followed: a file chosen in a dialog or from the recent list, or the event log. It also opens the
 * current file in the configured editor, edits the settings and clears the stored entries. Setting
 * Path builds a new FileWatcher and records the file through Registries and Files. ApplySettings
 * runs in the constructor before the timer starts, because ShowLines reads _settings and _font on
 * every tick.
 */
using ktox.Targets;
using ktox.Utils;
using ktox.Views;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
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
		private readonly ToolStripMenuItem _recentItem = new ToolStripMenuItem("Recent files");
		private readonly ToolStripMenuItem _editorItem = new ToolStripMenuItem("Open in editor");
		/// <summary>
		/// Stays null until a file or the event log is chosen; until then ShowLines returns at once
		/// on each tick.
		/// </summary>
		private AbstractWatcher _watcher;
		private Settings _settings;
		/// <summary>
		/// Uses the font name from the settings with the box's current size, so changing the
		/// settings never changes the text size.
		/// </summary>
		private Font _font;
		private string _path;

		public Encoding FileEncoding { get; set; }

		public string Path {
			get {
				return _path;
			}
			set {
				_path = value;
				// The watcher takes FileEncoding as it is at this moment, so the encoding must be
				// set before Path; Follow keeps that order.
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
			var fileMenu = new ToolStripMenuItem("File");
			fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
				new ToolStripMenuItem("Open...", null, (sender, e) => Open()),
				new ToolStripMenuItem("Event log", null, (sender, e) => FollowEventLog()),
				_recentItem,
				_editorItem,
				new ToolStripMenuItem("Settings...", null, (sender, e) => EditSettings()),
				new ToolStripMenuItem("Clear all entries", null, (sender, e) => ClearAllEntries()),
			});
			fileMenu.DropDownOpening += (sender, e) => FillMenu();
			// The path is quoted so that a path with spaces reaches the editor as one argument.
			// FillMenu disables this item while the event log is followed, which is when _path is
			// null.
			_editorItem.Click += (sender, e) => Process.Start(_settings.Editor, "\"" + _path + "\"");
			var menu = new MenuStrip();
			menu.Items.Add(fileMenu);
			Controls.Add(menu);
			MainMenuStrip = menu;
			// Must come before the timer starts, or the first Tick would read a null _settings.
			ApplySettings(Registries.GetSettings());
			_timer.Tick += (sender, e) => ShowLines();
			_timer.Start();
			// Program runs the message loop without a form, so closing this one ends it here.
			FormClosed += (sender, e) => Application.Exit();
		}

		/// <summary>
		/// Drops the recent entries whose file no longer exists and returns the others.
		/// </summary>
		public static List<RecentFile> GetExistingRecentFiles()
		{
			// Deletes the stored entries whose file is missing, then reads the list again, so the
			// list returned matches what is stored.
			Registries.DeleteRecentFiles(Registries.GetRecentFiles().FindAll(x => !File.Exists(x.FilePath)));
			return Registries.GetRecentFiles();
		}

		private void FillMenu()
		{
			_editorItem.Enabled = _watcher is FileWatcher;
			_recentItem.DropDownItems.Clear();
			foreach (var file in GetExistingRecentFiles()) {
				// C# gives each foreach pass its own file variable, so each menu item opens its
				// own entry.
				_recentItem.DropDownItems.Add(file.FilePath, null, (sender, e) => Follow(file.FilePath, file.Encoding));
			}
		}

		private void Follow(string path, Encoding encoding)
		{
			FileEncoding = encoding;
			Path = path;
		}

		private void FollowEventLog()
		{
			// Clearing _path makes the Path getter return null while the event log is followed.
			_path = null;
			_watcher = new EventLogWatcher();
			Text = "Event log: Application, System";
		}

		private void Open()
		{
			using (var dialog = new OpenFileDialog()) {
				if (dialog.ShowDialog() == DialogResult.OK) {
					// Falls back to UTF-8 when the detector gives null, which the tests show
					// happens for plain ASCII text.
					Follow(dialog.FileName, FileEncodingDetector.GetEncoding(dialog.FileName) ?? Encoding.UTF8);
				}
			}
		}

		private void EditSettings()
		{
			var settings = Registries.GetSettings();
			// The dialog edits this copy in place, so on Cancel the changes are simply dropped and
			// nothing is saved or applied.
			using (var dialog = new SettingsForm(settings)) {
				if (dialog.ShowDialog() == DialogResult.OK) {
					Registries.PutSettings(settings);
					ApplySettings(settings);
				}
			}
		}

		private void ClearAllEntries()
		{
			Registries.ClearAllEntries();
			// Reads the settings back after the clear, so the window uses the values that are
			// stored now.
			ApplySettings(Registries.GetSettings());
		}

		private void ApplySettings(Settings settings)
		{
			_settings = settings;
			// Set on each line shown, since a new font for the whole box drops the colours shown.
			_font = new Font(settings.Font, _text.Font.Size);
			Opacity = settings.OpacityValue;
		}

		private void ShowLines()
		{
			// Read may give null, as after a file's first read or after it was cut, or an empty
			// list; both skip the tick.
			var lines = _watcher == null ? null : _watcher.Read();
			if (lines == null || lines.Count == 0) {
				return;
			}
			var keywords = _settings.HighlightKeywordArray;
			foreach (var line in lines) {
				// With the caret at the end and nothing selected, the font and colour set next
				// apply to the text appended after them.
				_text.SelectionStart = _text.TextLength;
				_text.SelectionFont = _font;
				// The match is a case-sensitive substring test: with keywords WARN and FAIL, "disk
				// FAIL" gets the highlight colour and "disk fail" gets the box's normal colour.
				_text.SelectionColor = keywords != null && keywords.Any(x => line.Contains(x)) ? _settings.HighlightColor : _text.ForeColor;
				_text.AppendText(line + "\n");
			}
			// Moves the caret to the end and scrolls to it, so the newest line stays in view.
			_text.SelectionStart = _text.TextLength;
			_text.ScrollToCaret();
		}
	}
}
