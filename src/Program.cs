/*
 * Creates and shows the main window, then reads an optional file path and code page from the
 * command line and applies them to it. It then starts the update check and runs the message loop
 * with no main form.
 */
using ktox.Utils;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ktox
{
	static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			var form = new MainForm();
			form.Show();

			if (args.Length > 0) {
				var cp = 0;
				string path = null;
				foreach (var arg in args) {
					// An argument such as /cp932 or -cp65001 sets the code page. Any other
					// argument is taken as the path, so the last such argument wins.
					var m = Regex.Match(arg, "[/-]cp([0-9]+)");
					if (m.Success) {
						// If the digits overflow an int, TryParse leaves cp at 0, so the encoding
						// falls back to detection.
						int.TryParse(m.Groups[1].Value, out cp);
					}
					else {
						path = arg;
					}
				}

				if (path != null) {
					// An explicit code page takes precedence. Otherwise the file's bytes are
					// inspected, and UTF-8 is used when detection returns null.
					form.FileEncoding = cp != 0 ? Encoding.GetEncoding(cp) : FileEncodingDetector.GetEncoding(path) ?? Encoding.UTF8;
					form.Path = path;
				}
			}

			UpdateChecker.Execute();

			Application.Run();
		}
	}
}
