/*
 * Turns new records from Windows event logs into text lines, one per record. Logs that throw
 * UnauthorizedAccessException when opened are reported in a message box and dropped in the
 * constructor. Each log keeps a bookmark to the last record seen. The first Read only sets it to
 * the newest existing record, so later reads return records written after that. Each Read opens a
 * fresh reader per log and moves the bookmark forward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ktox.Targets
{
	public class EventLogWatcher : AbstractWatcher
	{
		public class Log
		{
			public string Name { get; set; }
			public EventBookmark Bookmark { get; set; }
			public bool Started { get; set; }
		}

		private Log[] _logs;

		public EventLogWatcher()
		{
			SetLogNames(new string[] { "Application", "System" });
		}

		public EventLogWatcher(params string[] names)
		{
			SetLogNames(names);
		}

		private void SetLogNames(params string[] names)
		{
			_logs = names
				.Where(x => IsAccessable(x))
				.Select(x => new Log{ Name = x })
				.ToArray();
		}

		public override List<string> Read()
		{
			var lines = new List<string>();
			foreach (var log in _logs) {
				using (var reader = new EventLogReader(log.Name)) {
					EventRecord rec = null;
					if (!log.Started) {
						log.Started = true;
						// On the first call the bookmark goes to the newest existing record, so
						// history is skipped. That record is not returned, because reading resumes
						// one past it.
						reader.Seek(SeekOrigin.End, -1);
						rec = reader.ReadEvent();
						if (rec != null) {
							log.Bookmark = rec.Bookmark;
						}
					}
					// Resumes right after the last record returned; while the log has had no record
					// the bookmark stays null and reading starts at the first record.
					if (log.Bookmark != null) {
						reader.Seek(log.Bookmark, 1);
					}
					else {
						reader.Seek(SeekOrigin.Begin, 0);
					}
					// Reads until ReadEvent returns null. An EventLogNotFoundException ends this
					// log's pass for the current call and keeps the bookmark where it was.
					do {
						try {
							rec = reader.ReadEvent();
							if (rec != null) {
								lines.Add(GetLine(log.Name, rec));
								log.Bookmark = rec.Bookmark;
							}
						}
						catch (EventLogNotFoundException) {
							rec = null;
						}
					} while (rec != null);
				}
			}
			return lines;
		}

		private string GetLine(string name, EventRecord rec)
		{
			// Produces, for example, "time Application [Error] Provider(1000) description". A
			// missing time or level becomes empty.
			return string.Format("{0} {1} [{2}] {3}({4}) {5}", 
				rec.TimeCreated.HasValue ? rec.TimeCreated.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty,
				name,
				rec.LevelDisplayName ?? string.Empty, 
				rec.ProviderName,
				rec.Id,
				rec.FormatDescription());
		}

		/// <summary>
		/// Opening and disposing a reader is the probe. Only UnauthorizedAccessException is caught,
		/// so other failures reach the constructor.
		/// </summary>
		private bool IsAccessable(string name)
		{
			try {
				using (var reader = new EventLogReader(name)) {
					// no op
				}
				return true;
			}
			catch (UnauthorizedAccessException) {
				MessageBox.Show(string.Format("Cannot access {0}.", name), "ERROR");
				return false;
			}
		}
	}
}
