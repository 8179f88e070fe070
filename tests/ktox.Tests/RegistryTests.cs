/*
 * Tests Registries' recent list, settings and key move, and MainForm's use of them, under
 * HKEY_CURRENT_USER. The constructor saves the values of both program keys and then deletes the
 * keys; Dispose deletes them again and writes back what was saved. This way each test starts from
 * empty keys and leaves the user's data as it found it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ktox.Tests
{
	/// <summary>
	/// Each test starts without the program's keys and puts back what was there before.
	/// </summary>
	public class RegistryTests : IDisposable
	{
		private static readonly string[] Keys = { @"Software\ktx", @"Software\ketsux" };
		private readonly Dictionary<string, Dictionary<string, object>> _saved = new Dictionary<string, Dictionary<string, object>>();

		public RegistryTests()
		{
			foreach (var name in Keys) {
				using (var key = Registry.CurrentUser.OpenSubKey(name)) {
					// A null entry marks a key that did not exist, so Dispose leaves that key
					// deleted.
					_saved[name] = key == null ? null : key.GetValueNames().ToDictionary(x => x, x => key.GetValue(x));
				}
				// Passing false lets a key that is already absent be skipped without an exception.
				Registry.CurrentUser.DeleteSubKeyTree(name, false);
			}
		}

		public void Dispose()
		{
			foreach (var saved in _saved) {
				Registry.CurrentUser.DeleteSubKeyTree(saved.Key, false);
				if (saved.Value != null) {
					using (var key = Registry.CurrentUser.CreateSubKey(saved.Key)) {
						foreach (var value in saved.Value) {
							key.SetValue(value.Key, value.Value);
						}
					}
				}
			}
		}

		[Fact]
		public void InsertRecentFileMovesThePathToTheFrontAndKeepsTwenty()
		{
			for (var i = 0; i < 25; i++) {
				Registries.InsertRecentFile("file" + i, Encoding.UTF8);
			}
			// After file0 to file24, inserting file10 again moves it to the front with code page
			// 932. The list then reads file10, file24, file23 and so on, is cut to 20 entries, and
			// holds file10 once.
			Registries.InsertRecentFile("file10", Encoding.GetEncoding(932));

			var files = Registries.GetRecentFiles();
			Assert.Equal(20, files.Count);
			Assert.Equal(new[] { "file10", "file24", "file23" }, files.Take(3).Select(x => x.FilePath));
			Assert.Equal(932, files[0].Encoding.CodePage);
			Assert.Equal(1, files.Count(x => x.FilePath == "file10"));
		}

		[Fact]
		public void RecentFileReadsBothForms()
		{
			// The stored form is time, code page and path. The path keeps its comma, so only the
			// first two commas split fields.
			var file = RecentFile.Parse("2020-01-02 03:04,932,C:\\a,b.log");
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 0), file.LastOpened);
			Assert.Equal(932, file.Encoding.CodePage);
			Assert.Equal("C:\\a,b.log", file.FilePath);
			Assert.Equal("2020-01-02 03:04,932,C:\\a,b.log", file.ToString());

			// The older two-field form, without a code page, reads as UTF-8.
			var old = RecentFile.Parse("2020-01-02 03:04,C:\\old.log");
			Assert.Equal(Encoding.UTF8, old.Encoding);
			Assert.Equal("C:\\old.log", old.FilePath);
			// An empty string parses to null.
			Assert.Null(RecentFile.Parse(""));
		}

		[Fact]
		public void SettingsAreReadBackAsSaved()
		{
			// With no key stored, the highlight keyword is "ERROR".
			Assert.Equal("ERROR", Registries.GetSettings().HighlightKeywords);
			Registries.PutSettings(new Settings {
				Editor = "vi",
				Font = "Mono",
				OpacityValue = 0.57,
				HighlightKeywords = "WARN FAIL ",
				HighlightColor = Color.Blue,
			});

			var settings = Registries.GetSettings();
			Assert.Equal("vi", settings.Editor);
			Assert.Equal("Mono", settings.Font);
			Assert.Equal(0.57, settings.OpacityValue);
			// Splitting the keywords drops the trailing space, so no empty keyword is kept.
			Assert.Equal(new[] { "WARN", "FAIL" }, settings.HighlightKeywordArray);
			// The colours are compared by ARGB value, since Color equality also compares the
			// colour's name.
			Assert.Equal(Color.Blue.ToArgb(), settings.HighlightColor.ToArgb());
		}

		[Fact]
		public void OldKeyIsMovedToTheNewOne()
		{
			using (var old = Registry.CurrentUser.CreateSubKey(@"Software\ketsux")) {
				// A value written under the older key name.
				old.SetValue("file#0", "2020-01-02 03:04,65001,old.log");
			}
			Assert.Equal("old.log", Registries.GetRecentFiles()[0].FilePath);
			// Reading the list moves the old key's entries to the new key and deletes the old key.
			Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\ketsux"));
		}

		[Fact]
		public void RecentFilesThatNoLongerExistAreDropped()
		{
			var path = Path.GetTempFileName();
			try {
				Registries.InsertRecentFile(path + ".gone", Encoding.UTF8);
				Registries.InsertRecentFile(path, Encoding.UTF8);
				// The entry whose file is missing is dropped, and only the existing temp file
				// remains.
				Assert.Equal(new[] { path }, MainForm.GetExistingRecentFiles().Select(x => x.FilePath));
			}
			finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void SettingPathOnTheWindowPutsItInFrontOfTheRecentList()
		{
			var path = Path.GetTempFileName();
			try {
				// Building the form also reads the settings; setting FileEncoding before Path
				// gives the watcher its encoding.
				using (var form = new MainForm()) {
					form.FileEncoding = Encoding.UTF8;
					form.Path = path;
				}
				Assert.Equal(path, Registries.GetRecentFiles()[0].FilePath);
			}
			finally {
				File.Delete(path);
			}
		}
	}
}
