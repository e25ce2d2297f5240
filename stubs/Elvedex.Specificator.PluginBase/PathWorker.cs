// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
using System.IO;

namespace Elvedex.Common
{
    public static class PathWorker
    {
        /// <summary>
        /// The path itself when no file stands there, else the first free "name (N).ext".
        /// </summary>
        public static string NextAvailableFileName(string path)
        {
            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var candidate = path;
            for (var number = 1; File.Exists(candidate); number++)
            {
                candidate = Path.Combine(directory, string.Format("{0} ({1}){2}", name, number, extension));
            }
            return candidate;
        }
    }
}
