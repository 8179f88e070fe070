/*
 * Base for watch targets; each Read call returns a list of text lines.
 */
using System.Collections.Generic;

namespace ktox.Targets
{
	public abstract class AbstractWatcher
	{
		public abstract List<string> Read();
	}
}
