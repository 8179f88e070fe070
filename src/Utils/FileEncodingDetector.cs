using System;
using System.IO;
using System.Text;

namespace ktox.Utils
{
	public static class FileEncodingDetector
	{
		public static Encoding GetEncoding(string path)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				var buffer = new byte[1024];

				// Only the first four bytes are checked for a byte order mark.
				var length = stream.Read(buffer, 0, 4);
				// Unicode、UniCode Big Endian、UTF-8、UTF-32
				var bom = GetEncodingFromBOM(buffer, length);
				if (bom != null) {
					return bom;
				}

				stream.Seek(0, SeekOrigin.Begin);
				// Tries up to ten 1024-byte blocks; each block is judged on its own, and a block
				// with no bytes above 0x7F matches neither test, so the next block is tried.
				for (var i = 0; i < 10; i++) {
					length = stream.Read(buffer, 0, buffer.Length);
					// UTF-8
					if (IsUTF8(buffer, length)) {
						return Encoding.UTF8;
					}
					// Shift_JIS
					if (IsSJIS(buffer, length)) {
						return Encoding.GetEncoding(932);
					}
				}
			}
			return null;  // unknown
		}

		private static Encoding GetEncodingFromBOM(byte[] buffer, int length)
		{
			var bytes = new byte[length];
			Array.Copy(buffer, bytes, length);
			// Unicode[big endian]
			if (EqualsBytes(bytes, 0xFE, 0xFF)) {
				return Encoding.BigEndianUnicode;
			}
			// UTF-32
			if (EqualsBytes(bytes, 0xFF, 0xFE, 0x00, 0x00)) {
				return Encoding.UTF32;
			}
			// Unicode[little endian]
			if (EqualsBytes(bytes, 0xFF, 0xFE)) {
				return Encoding.Unicode;
			}
			// UTF-8
			if (EqualsBytes(bytes, 0xEF, 0xBB, 0xBF)) {
				return Encoding.UTF8;
			}
			return null;
		}

		private static bool EqualsBytes(byte[] a, params byte[] b)
		{
			if (a.Length >= b.Length) {
				for (int i = 0; i < b.Length; i++) {
					if (a[i] != b[i])
						return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when at least one valid multibyte sequence is seen; pure ASCII returns false.
		/// A sequence cut at the block end is accepted.
		/// </summary>
		private static bool IsUTF8(byte[] buffer, int length)
		{
			var use2ndByte = false;

			for (var i = 0; i < length; i++) {
				var c = buffer[i];

				// UTF-8 の文字バイト数、多バイト文字でなければ 0
				var charLen = 0;

				if ((c & 0x80) != 0) {
					if ((c & 0xE0) == 0xC0)
						charLen = 2;
					else if ((c & 0xF0) == 0xE0)
						charLen = 3;
					else if ((c & 0xF8) == 0xF0)
						charLen = 4;

					// UTF-8 の 5～6 バイト文字は現在は存在しないっぽいので False
					if (charLen == 0)
						return false;

					// 2バイトめ以降は UTF-8 の範囲内になければならない
					for (var j = 1; j < charLen && i + j < length; j++) {
						if (!Is2ndByteOfUTF8(buffer[i + j]))
							return false;
					}
					// 有効な UTF-8 文字フラグをオン
					use2ndByte = true;

					// ループ位置を調整（※ループカウンタを書き換えるのは推奨されないが、とりあえずこれで！）
					// ※ for では一周またループカウンタを増やす処理が入るので、多バイト文字の byte 数 - 1 だけをセットしておく
					i += charLen - 1;
				}
			}
			return use2ndByte;
		}

		/// <summary>
		/// Each byte above 0x7F must be a half-width katakana or a lead byte followed by a trail
		/// byte; a lead byte at the block end is accepted unchecked.
		/// </summary>
		private static bool IsSJIS(byte[] buffer, int length)
		{
			var whetherUse2ndByte = false;

			for (var i = 0; i < length; i++) {
				if ((buffer[i] & 0x80) != 0) {
					// Half-width katakana take a single byte.
					if (0xA1 <= buffer[i] && buffer[i] <= 0xDF) {
						whetherUse2ndByte = true;
						continue;
					}
					// Shift_JIS の ASCII の範囲以外
					if (!IsLeadByteOfSJIS(buffer[i]))
						return false;
					// 2 バイトコードの 2 バイト目が Shift_JIS の範囲か
					if (i + 1 < length) {
						if (!IsTrailByteOfSJIS(buffer[i + 1]))
							return false;
					}
					whetherUse2ndByte = true;
					i += 1;
				}
			}
			return whetherUse2ndByte;
		}

		// 日本語 UTF-8 の 2 バイト目か
		private static bool Is2ndByteOfUTF8(byte b)
		{
			return (b & 0xC0) == 0x80;
		}

		// 2バイト文字の1バイト目か
		private static bool IsLeadByteOfSJIS(byte b)
		{
			return (0x81 <= b && b <= 0x9F) ||
					(0xE0 <= b && b <= 0xFC);
		}

		// 2バイト文字の2バイト目か
		private static bool IsTrailByteOfSJIS(byte b)
		{
			return (0x40 <= b && b <= 0x7E) ||
						(0x80 <= b && b <= 0xFC);
		}
	}
}
