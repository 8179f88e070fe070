/*
 * Holds one recent-file entry and converts it to and from one line of text: the time to the
 * minute, the code page and the path, separated by commas. Parse also accepts an older two-field
 * "time,path" line and assumes UTF-8 for it. It returns null for empty or unmatched text. Equality
 * looks only at the path.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ktox
{
	public class RecentFile
	{
		public string FilePath { get; set; }
		public DateTime LastOpened { get; set; }
		public Encoding Encoding { get; set; }

		public override string ToString()
		{
			// The path is written last, so commas inside it survive a round trip through Parse.
			return string.Join(
				",",
				LastOpened.ToString("yyyy-MM-dd HH:mm"),
				Encoding.CodePage,
				FilePath);
		}

		public static RecentFile Parse(string value)
		{
			if (!string.IsNullOrEmpty(value)) {
				// The path group is last and greedy, so a path containing commas is kept whole.
				var m = Regex.Match(value, @"^([0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}),([0-9]+),(.+)$");
				if (m.Success) {
					return new RecentFile {
						LastOpened = DateTime.Parse(m.Groups[1].Value, null, System.Globalization.DateTimeStyles.RoundtripKind),
						Encoding = Encoding.GetEncoding(int.Parse(m.Groups[2].Value)),
						FilePath = m.Groups[3].Value,
					};
				}

				// Fallback for lines without a code page: the line is split at the first comma
				// only. DateTime.Parse throws if the first field is not a date.
				var xs = value.Split(new char[] { ',' }, 2);
				if (xs.Length == 2) {
					return new RecentFile {
						LastOpened = DateTime.Parse(xs[0], null, System.Globalization.DateTimeStyles.RoundtripKind),
						Encoding = Encoding.UTF8,
						FilePath = xs[1],
					};
				}
			}
			return null;
		}

		public override bool Equals(object obj)
		{
			var x = obj as RecentFile;
			if (x == null)
				return false;
			// Entries with the same path are equal whatever their time or encoding.
			// DeleteRecentFiles relies on this through List.Contains.
			return FilePath == x.FilePath;
		}

		public override int GetHashCode()
		{
			var hash = 0;
			if (FilePath != null) {
				hash += 1000000007 * FilePath.GetHashCode();
			}
			hash += 1000000009 * LastOpened.GetHashCode();
			if (Encoding != null) {
				hash += 1000000021 * Encoding.GetHashCode();
			}
			return hash;
		}
	}
}
