using System;
using System.Windows;

namespace CylaNix.UI.Example
{
    public static class Program
    {
        /// <summary>
        /// WPF needs the UI thread in a single-threaded apartment, otherwise creating the window
        /// throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new Application().Run(new ExampleWindow());
        }
    }
}
