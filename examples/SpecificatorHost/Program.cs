using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.Specificator.PluginBase;

namespace SpecificatorHost
{
    /// <summary>
    /// Does the host's part for the template plug-ins: picks the plug-in by the template's
    /// extension, fills its data from the command line and runs it; or joins documents.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "combine")
            {
                var extension = Path.GetExtension(args[1]).TrimStart('.');
                var combine = (IDocumentCombine)Activator.CreateInstance(FindType(type =>
                    typeof(IDocumentCombine).IsAssignableFrom(type) &&
                    type.GetCustomAttributes<DocumentCombineAttribute>().Any(a => a.Extensions == extension)));
                combine.Combine(args.Skip(2).ToArray(), args[1]);
                Console.WriteLine(args[1]);
                return 0;
            }
            if (args.Length < 3)
            {
                Console.Error.WriteLine("SpecificatorHost <template> <target folder> <target name> [NAME=value | NAME=a|b|c | NAME=a;b|c | NAME=@picture.png]...");
                Console.Error.WriteLine("SpecificatorHost combine <result> <document> <document>...");
                return 1;
            }

            var templateExtension = Path.GetExtension(args[0]).TrimStart('.');
            var plugin = (PluginBase)Activator.CreateInstance(FindType(type =>
                typeof(PluginBase).IsAssignableFrom(type) &&
                type.GetCustomAttributes<PluginAttribute>().Any(a => a.TemplateExtension == templateExtension)));
            plugin.TemplateFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), Path.GetFileNameWithoutExtension(args[0]));
            plugin.TargetPath = args[1];
            plugin.TargetFileName = args[2];
            foreach (var pair in args.Skip(3).Select(arg => arg.Split(new[] { '=' }, 2)))
            {
                plugin.DataForOutput[pair[0]] = pair[1].StartsWith("@") ? new Bitmap(pair[1].Substring(1))
                    : pair[1].Contains(";") ? pair[1].Split('|').Select(element => element.Split(';')).ToArray()
                    : pair[1].Contains("|") ? (object)pair[1].Split('|') : pair[1];
            }
            plugin.Run();
            Console.WriteLine(plugin.ResultFileName);
            return 0;
        }

        /// <summary>
        /// The first plug-in class in the assemblies beside the host that fits.
        /// </summary>
        private static Type FindType(Func<Type, bool> fits)
        {
            var types = new List<Type>();
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                try
                {
                    types.AddRange(Assembly.LoadFrom(file).GetExportedTypes());
                }
                catch (Exception)
                {
                    // Not a .NET assembly or one that does not load here: it holds no plug-in.
                }
            }
            var found = types.FirstOrDefault(type => !type.IsAbstract && fits(type));
            if (found == null)
                throw new InvalidOperationException("No plug-in fits.");
            return found;
        }
    }
}
