/*
 * Keeps the recent-file list and the settings as string values under one per-user registry key.
 * Every access first copies values from an older key name into it. Recent files occupy up to 20
 * slots named file#0 to file#19, newest first. Inserting moves an existing path to the front, and
 * writing always fills all 20 slots.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ktox
{
	public class Registries
	{
		const int MAX_RECENT = 20;

		public static List<RecentFile> GetRecentFiles()
		{
			var files = new List<RecentFile>();
			using (var sub = GetSubKey()) {
				// Missing or blank slots parse to null and are skipped, so fewer than 20 entries
				// can come back.
				for (int i = 0; i < MAX_RECENT; i++) {
					var value = sub.GetValue("file#" + i) as string;
					var rec = RecentFile.Parse(value);
					if (rec != null) {
						files.Add(rec);
					}
				}
			}
			return files;
		}

		public static void PutRecentFiles(List<RecentFile> files)
		{
			files = files ?? new List<RecentFile>();
			using (var sub = GetSubKey()) {
				for (int i = 0; i < MAX_RECENT; i++) {
					// Entries beyond the twentieth are dropped. Unused slots are overwritten with
					// empty strings, so entries left over from a longer earlier list cannot
					// reappear.
					var value = (i < files.Count) ? files[i].ToString() : "";
					sub.SetValue("file#" + i, value);
				}
			}
		}

		public static void InsertRecentFile(string path, Encoding encoding)
		{
			var xs = GetRecentFiles();

			// Removing an existing entry for the same path before inserting keeps each path listed
			// once. It also moves that path to position 0.
			var val = xs.Find(x => x.FilePath == path);
			if (val != null) {
				xs.Remove(val);
			}

			xs.Insert(0, new RecentFile {
				LastOpened = DateTime.Now,
				Encoding = encoding,
				FilePath = path,
			});

			PutRecentFiles(xs);
		}

		public static void DeleteRecentFiles(List<RecentFile> deleteFiles)
		{
			// Entries are matched by path only, through RecentFile.Equals.
			var list = GetRecentFiles().Where(x => !deleteFiles.Contains(x)).ToList();
			PutRecentFiles(list);
		}

		public static Settings GetSettings()
		{
			using (var sub = GetSubKey()) {
				var value = sub.GetValue("settings") as string;
				return Settings.Parse(value);
			}
		}

		public static void PutSettings(Settings settings)
		{
			using (var sub = GetSubKey()) {
				sub.SetValue("settings", settings.ToString());
			}
		}

		private static RegistryKey GetSubKey()
		{
			// Runs on every access, so values still under the old key are copied across before any
			// read or write.
			RenameOldKey();
			// HKEY_CURRENT_USER\Software\ktx
			return Registry.CurrentUser.CreateSubKey(@"Software\ktx");
		}

		private static void RenameOldKey()
		{
			var rename = false;
			// rename HKEY_CURRENT_USER\Software\ketsux to HKEY_CURRENT_USER\Software\ktx
			using (var oldKey = Registry.CurrentUser.OpenSubKey(@"Software\ketsux"))
			using (var newKey = Registry.CurrentUser.CreateSubKey(@"Software\ktx")) {
				if (oldKey != null) {
					rename = true;
					// Values are copied one by one, overwriting same-named values. The old tree is
					// deleted only after both keys are closed.
					foreach (var name in oldKey.GetValueNames()) {
						newKey.SetValue(name, oldKey.GetValue(name));
					}
				}
			}
			if (rename) {
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\ketsux");
			}
		}

		public static void ClearAllEntries()
		{
			// Opening the key first migrates any old key and makes sure the key exists.
			// DeleteSubKeyTree throws when the key is missing.
			using (GetSubKey()) {
			}
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\ktx");
		}
	}
}
