// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
using System;

namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Marks a PluginBase class that the host loads, with its name and the extension of the
    /// templates it fills.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string templateExtension)
        {
            Name = name;
            TemplateExtension = templateExtension;
        }

        public string Name { get; private set; }

        public string TemplateExtension { get; private set; }
    }
}
