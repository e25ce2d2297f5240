/*
 * Resolves display strings by name, checking a process-wide table of overrides first and falling
 * back to the StringLibrary resources for StringLibrary.Culture.
 */
using System.Windows;
using System.Collections.Generic;


using MelleRa.Windows.Controls.Gantt;


namespace MelleRa.Windows.Controls.Gantt.Resources
{
    public class LocalizedStrings
    {
        static Dictionary<string, string> _userDict = null;

        static StringLibrary resource1 = new StringLibrary();

        static LocalizedStrings()
        {
            _userDict = new Dictionary<string, string>();
        }

        public static string GetLocalizedString(string name)
        {
            if (_userDict.ContainsKey(name))
                return _userDict[name];
            
            return StringLibrary.ResourceManager.GetString(name, StringLibrary.Culture);
        }

        /// <summary>
        /// A null value removes the override, so later lookups return the resource string again.
        /// </summary>
        public static void OverrideLocalizedString(string name, string value)
        {
            if (value == null)
                _userDict.Remove(name);
            else
                _userDict[name] = value;
        }
    }

}
