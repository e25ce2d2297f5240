// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Joins several documents into one.
    /// </summary>
    public interface IDocumentCombine
    {
        void Combine(string[] documentPaths, string resultFilePath);
    }
}
