using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ktox.Targets
{
	/// <summary>
	/// Follows a file by byte offset; the file is opened with FileShare.ReadWrite so the writer can
	/// keep appending.
	/// </summary>
	public class FileWatcher : AbstractWatcher
	{
		private readonly Encoding _encoding;
		private readonly string _path;

		private long _pos = -1;

		public FileWatcher(string path, Encoding encoding)
		{
			_path = path;
			_encoding = encoding;
		}

		public override List<string> Read()
		{
			var lines = new List<string>();
			using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				var reader = new StreamReader(stream, _encoding);
				var len = stream.Seek(0, SeekOrigin.End);
				// A file shorter than the saved offset is treated as rewritten and read again from
				// the start.
				if (len < _pos) {
					// ファイルのサイズが小さくなってたらファイル全体を対象にしてみる
					_pos = -1;
				}
				if (_pos < 0) {
					// はじめはファイルの末尾 20KB だけ読む
					if (len > 20 * 1024) {
						stream.Seek(-(20 * 1024), SeekOrigin.End);
						// Seeking 20KB back usually lands mid-line, so the partial first line is
						// discarded up to the encoded line feed, read in steps of its width: the
						// reader would read ahead past its end.
						var newline = _encoding.GetBytes("\n");
						var bytes = new byte[newline.Length];
						while (stream.Read(bytes, 0, bytes.Length) == bytes.Length && !bytes.SequenceEqual(newline)) {
						}
					}
					else {
						stream.Seek(0, SeekOrigin.Begin);
					}
					_pos = stream.Position;
					// The first call only records the starting offset and returns null instead of
					// a list.
					return null;
				}

				stream.Seek(_pos, SeekOrigin.Begin);
				while (!reader.EndOfStream) {
					lines.Add(reader.ReadLine());
				}
				// StreamReader reads ahead in blocks, so Position is the end of what was buffered,
				// which is the file end after reading to EndOfStream.
				_pos = stream.Position;
			}
			return lines;
		}
	}
}
