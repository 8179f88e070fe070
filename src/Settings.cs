/*
 * Holds the editor, font, opacity and highlight settings and converts them to and from one string
 * of name:value pairs. Parse starts from the defaults and overrides only the fields it finds. A
 * null or empty string, or a field that does not match, therefore leaves the default for that
 * field. Opacity is kept as a fraction but stored as a whole percentage.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace ktox
{
	public class Settings
	{
		public string Editor { get; set; }
		public string Font { get; set; }
		public double OpacityValue { get; set; }
		public string HighlightKeywords { get; set; }
		public Color HighlightColor { get; set; }

		public string[] HighlightKeywordArray {
			get {
				if (string.IsNullOrEmpty(HighlightKeywords))
					return null;
				// Keywords are separated by single spaces. Consecutive spaces produce empty
				// elements. The property returns null when no keywords are set.
				return HighlightKeywords.Split(new char[] { ' ' });
			}
		}

		public override string ToString()
		{
			// Opacity is stored as the nearest whole percentage, so 0.57 is saved as 57.
			return string.Format("editor:'{0}',font:'{1}',opacity:{2},highlightKeywords:'{3}',highlightColor:'{4}'",
				Editor, Font, (int)Math.Round(OpacityValue * 100), HighlightKeywords.Trim(), ColorTranslator.ToHtml(HighlightColor));
		}

		public static Settings Parse(string value)
		{
			var settings = DefaultSettings();
			if (!string.IsNullOrEmpty(value)) {
				// Quoted values are matched up to the next single quote, so a value containing a
				// quote is cut short there.
				var match = Regex.Match(value, @"editor:'(.*?)'");
				if (match.Success) {
					settings.Editor = match.Groups[1].Value;
				}

				match = Regex.Match(value, @"font:'(.*?)'");
				if (match.Success) {
					settings.Font = match.Groups[1].Value;
				}

				// Only digits match, so a stored 57 becomes 0.57. A negative value does not match
				// and keeps the default of 1.
				match = Regex.Match(value, @"opacity:([0-9]+)");
				if (match.Success) {
					settings.OpacityValue = int.Parse(match.Groups[1].Value) / 100.0;
				}

				match = Regex.Match(value, @"highlightKeywords:'(.*?)'");
				if (match.Success) {
					settings.HighlightKeywords = match.Groups[1].Value;
				}

				match = Regex.Match(value, @"highlightColor:'(.*?)'");
				if (match.Success) {
					// ToString writes the color with ColorTranslator.ToHtml, so both names such as
					// Red and #RRGGBB hex values come back through FromHtml.
					settings.HighlightColor = ColorTranslator.FromHtml(match.Groups[1].Value);
				}
			}
			return settings;
		}

		private static Settings DefaultSettings()
		{
			return new Settings {
				Editor = "notepad",
				Font = "MS UI Gothic",
				OpacityValue = 1,
				HighlightKeywords = "ERROR",
				HighlightColor = Color.Red,
			};
		}
	}
}
