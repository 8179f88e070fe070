/*
 * Counts how many times each path string has been added, in one shared dictionary behind a single
 * instance. It then lists the paths from most to least often added.
 */
using System.Collections.Generic;
using System.Linq;

namespace ktox
{
	public sealed class Files
	{
		private static readonly Files instance = new Files();
		public static Files Instance {
			get {
				return instance;
			}
		}

		private Dictionary<string, int> _files = new Dictionary<string, int>();

		private Files()
		{
		}

		public static void Load()
		{
		}

		public static void Save()
		{
		}

		public static void Add(string file)
		{
			if (!Instance._files.ContainsKey(file)) {
				Instance._files[file] = 0;
			}
			Instance._files[file] += 1;
		}

		public static List<string> List()
		{
			// Adding a.log twice and b.log once gives [a.log, b.log].
			return Instance._files
				.OrderByDescending(x => x.Value)
				.Select(x => x.Key)
				.ToList();
		}
	}
}
