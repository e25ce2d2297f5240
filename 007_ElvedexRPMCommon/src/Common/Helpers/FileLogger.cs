using System;
using System.IO;

namespace Elvedex.RPM.Common.Helpers
{
	/// <summary>
	/// Appends time-stamped lines to the log file beside the program.
	/// </summary>
	public static class FileLogger
	{
		public static void PluginLoadLog(string message)
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginLoad.log");
			File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
		}
	}
}
