// Stand-in for the Windows event log reader, which Mono does not have; compiled into ktox.exe only
// when not building on Windows. A log is a text file named after it, with ".log", in the folder
// named by EVENTLOG_DIR: one event a line, its time, level, provider, id and message separated by
// tabs. A log whose file does not exist is empty. Only the members that EventLogWatcher uses.
using System.IO;

namespace System.Diagnostics.Eventing.Reader
{
	/// <summary>
	/// Stands for one record, by its index in the log.
	/// </summary>
	public class EventBookmark
	{
		internal int Index { get; set; }
	}

	public class EventLogNotFoundException : Exception
	{
	}

	public class EventRecord
	{
		private string _message;

		public EventBookmark Bookmark { get; private set; }
		public DateTime? TimeCreated { get; private set; }
		public string LevelDisplayName { get; private set; }
		public string ProviderName { get; private set; }
		public int Id { get; private set; }

		internal EventRecord(int index, string line)
		{
			var xs = line.Split(new char[] { '\t' }, 5);
			Bookmark = new EventBookmark { Index = index };
			TimeCreated = DateTime.Parse(xs[0]);
			LevelDisplayName = xs[1];
			ProviderName = xs[2];
			Id = int.Parse(xs[3]);
			_message = xs[4];
		}

		public string FormatDescription()
		{
			return _message;
		}
	}

	public class EventLogReader : IDisposable
	{
		private readonly string[] _lines;
		private int _next;

		public EventLogReader(string logName)
		{
			var path = Path.Combine(Environment.GetEnvironmentVariable("EVENTLOG_DIR") ?? ".", logName + ".log");
			_lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
		}

		public void Seek(SeekOrigin origin, long offset)
		{
			_next = (int)offset + (origin == SeekOrigin.End ? _lines.Length : origin == SeekOrigin.Current ? _next : 0);
		}

		public void Seek(EventBookmark bookmark, long offset)
		{
			if (bookmark == null) {
				throw new ArgumentNullException("bookmark");
			}
			_next = bookmark.Index + (int)offset;
		}

		public EventRecord ReadEvent()
		{
			if (_next < 0 || _next >= _lines.Length) {
				return null;
			}
			var rec = new EventRecord(_next, _lines[_next]);
			_next++;
			return rec;
		}

		public void Dispose()
		{
		}
	}
}
