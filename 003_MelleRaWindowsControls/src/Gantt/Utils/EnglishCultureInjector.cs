using System;
using System.Globalization;
using System.Threading;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// A Utility class to wrap the sequence of code which changes the thread CurrentCulture and 
    /// CurrentUICulture variable to English and resets it to its original value post execution
    /// </summary>
    public class EnglishCultureInjector : IDisposable
    {
        private CultureInfo curCulture;
        private CultureInfo curUICulture;
        public EnglishCultureInjector()
        {
            curCulture = Thread.CurrentThread.CurrentCulture;
            curUICulture = Thread.CurrentThread.CurrentUICulture;

            // The previous cultures are captured first so Dispose can restore them. Use this in a
            // using block on the same thread, because the change affects only the current thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); 
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = curCulture;
            Thread.CurrentThread.CurrentUICulture = curUICulture;
        }
    }

}
