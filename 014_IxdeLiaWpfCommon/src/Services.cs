/*
 * Holds the logger factory that ExceptionWrapper calls each time it logs.
 */
using log4net;
using System;

namespace IxdeLia.Wpf.Common
{
    public static class Services
    {
        public static Func<ILog> GetLogger { get; set; }
    }
}
