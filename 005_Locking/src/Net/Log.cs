/*
 * Writes timestamped, formatted lines to any Trace subscribers, retrying up to ten times, 100 ms
 * apart, while a handler throws.
 */
using System;

namespace Locking.Net
{
	public static class Log
	{
		public static void Out(string fmt, params object[] args)
		{
			var s = DateTime.Now.ToString("yyMMdd.hhmmss ") + string.Format(fmt, args);
			for (var x = 0; x < 10; x++)
				try { Trace?.Invoke(s); break; }
				catch (Exception) { System.Threading.Thread.Sleep(100); }
		}
		public static event Action<string> Trace;
	}
}
