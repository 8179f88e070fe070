using ktox.Targets;
using ktox.Utils;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ktox.Tests
{
	public class FollowTests
	{
		[Fact]
		public void FileWatcherGivesTheTailThenTheAppendedLinesAndStartsOverWhenCut()
		{
			var path = Path.GetTempFileName();
			try {
				File.WriteAllText(path, new string('x', 30 * 1024) + "\nold\n");
				var watcher = new FileWatcher(path, Encoding.UTF8);
				Assert.Null(watcher.Read());
				File.AppendAllText(path, "new\n");
				Assert.Equal(new[] { "old", "new" }, watcher.Read());
				Assert.Empty(watcher.Read());

				File.WriteAllText(path, "cut\n");
				Assert.Null(watcher.Read());
				Assert.Equal(new[] { "cut" }, watcher.Read());
			}
			finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void EncodingIsDetectedFromBomOrBytes()
		{
			Assert.Equal(Encoding.BigEndianUnicode, Detect(Encoding.BigEndianUnicode.GetPreamble(), "a"));
			Assert.Equal(Encoding.UTF8, Detect(new byte[0], "日本語"));
			Assert.Equal(932, Detect(new byte[0], "日本語", 932).CodePage);
			Assert.Null(Detect(new byte[0], "plain"));
		}

		private static Encoding Detect(byte[] bom, string text, int codePage = 65001)
		{
			var path = Path.GetTempFileName();
			try {
				var bytes = Encoding.GetEncoding(codePage).GetBytes(text);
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
			Assert.Equal("thrice", Files.List()[0]);
		}
	}
}
