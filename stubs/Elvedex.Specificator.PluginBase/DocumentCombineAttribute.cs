// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
using System;

namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Marks an IDocumentCombine class and the extension of the documents it joins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentCombineAttribute : Attribute
    {
        public string Extensions { get; set; }
    }
}
