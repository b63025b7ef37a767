using System;
using System.Windows;
using Microsoft.Extensions.Configuration;

namespace IxdeLia.SuralinkIntegration.Example
{
    public static class Program
    {
        /// <summary>
        /// Reads ApiBaseAddress, ApiKey and Email from appsettings.json beside the program, each of
        /// them overridden by a command-line argument of its name (--ApiKey KEY), and shows the window.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            IConfiguration settings = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .AddCommandLine(args)
                .Build();
            var host = new ExampleHost(settings["ApiBaseAddress"], settings["ApiKey"], settings["Email"]);
            new Application().Run(new ExampleWindow(host));
        }
    }
}
