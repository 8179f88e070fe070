/*
 * Tests following a file or the event log, detecting a file's encoding, and the Files usage list.
 * Parallel runs are turned off because the event log test sets the process-wide EVENTLOG_DIR
 * variable and the registry tests change shared keys.
 */
using ktox.Targets;
using ktox.Utils;
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ktox.Tests
{
	public class FollowTests
	{
		[Theory]
		[InlineData(65001)]
		[InlineData(1200)]
		public void FileWatcherGivesTheTailThenTheAppendedLinesAndStartsOverWhenCut(int codePage)
		{
			var path = Path.GetTempFileName();
			var encoding = Encoding.GetEncoding(codePage);
			try {
				// Of the text already in the file, only "old" comes back, not the 30 KiB line.
				// UTF-8 and UTF-16 are both tested.
				File.WriteAllText(path, new string('x', 30 * 1024) + "\nold\n", encoding);
				var watcher = new FileWatcher(path, encoding);
				// The first Read gives null; lines arrive only from the second Read on.
				Assert.Null(watcher.Read());
				File.AppendAllText(path, "new\n", encoding);
				Assert.Equal(new[] { "old", "new" }, watcher.Read());
				Assert.Empty(watcher.Read());

				// Rewriting the file shorter makes one Read give null, and the next Read starts
				// from the top and gives "cut".
				File.WriteAllText(path, "cut\n", encoding);
				Assert.Null(watcher.Read());
				Assert.Equal(new[] { "cut" }, watcher.Read());
			}
			finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void EventLogWatcherGivesEachEventWrittenAfterTheFirstReadOnce()
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			// Points the event log reader at log files in this temporary folder.
			Environment.SetEnvironmentVariable("EVENTLOG_DIR", dir);
			try {
				var application = Path.Combine(dir, "Application.log");
				File.WriteAllText(application, "2026-01-02 03:04:05\tInformation\told\t1\tbefore\n");
				var watcher = new EventLogWatcher();
				// The first Read gives an empty list and marks where reading starts, so "before"
				// is never returned.
				Assert.Empty(watcher.Read());

				File.AppendAllText(application, "2026-01-02 03:04:06\tError\tapp\t2\tafter\n");
				// System was missing at the first Read.
				File.WriteAllText(Path.Combine(dir, "System.log"), "2026-01-02 03:04:07\tWarning\tsys\t3\tfirst\n");
				// Each event is shown as its time, the log name, the level in brackets, the
				// provider with its id, and then the message.
				Assert.Equal(new[] {
					"2026-01-02 03:04:06 Application [Error] app(2) after",
					"2026-01-02 03:04:07 System [Warning] sys(3) first",
				}, watcher.Read());
				Assert.Empty(watcher.Read());
			}
			finally {
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void EncodingIsDetectedFromBomOrBytes()
		{
			Assert.Equal(Encoding.BigEndianUnicode, Detect(Encoding.BigEndianUnicode.GetPreamble(), "a"));
			Assert.Equal(Encoding.UTF8, Detect(new byte[0], "日本語"));
			Assert.Equal(932, Detect(new byte[0], "日本語", 932).CodePage);
			Assert.Equal(932, Detect(new byte[0], "ｱﾌﾟﾘ", 932).CodePage);
			Assert.Null(Detect(new byte[0], "plain"));
		}

		private static Encoding Detect(byte[] bom, string text, int codePage = 65001)
		{
			var path = Path.GetTempFileName();
			try {
				var bytes = Encoding.GetEncoding(codePage).GetBytes(text);
				// Writes the byte order mark first, then appends the text in the given code page.
				File.WriteAllBytes(path, bom);
				using (var stream = new FileStream(path, FileMode.Append)) {
					stream.Write(bytes, 0, bytes.Length);
				}
				return FileEncodingDetector.GetEncoding(path);
			}
			finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void FilesListsTheMostAddedPathFirst()
		{
			Files.Add("once");
			Files.Add("thrice");
			Files.Add("thrice");
			Files.Add("thrice");
			// The path added three times comes before the path added once.
			Assert.Equal("thrice", Files.List()[0]);
		}
	}
}
