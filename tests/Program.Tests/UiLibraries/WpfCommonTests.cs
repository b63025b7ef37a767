using System;
using IxdeLia.Wpf.Common;
using IxdeLia.Wpf.Common.Helpers;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Program.Tests.UiLibraries
{
    /// <summary>
    /// The window-free helper of 014: the log-and-swallow wrapper.
    /// </summary>
    public class WpfCommonTests
    {
        [Fact]
        public void Wrap_LogsTheExceptionUnderTheCallerAndReturnsDefault()
        {
            // A private repository, so the memory appender records only this test's events.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(repository, memory);
            ILog log = LogManager.GetLogger(repository.Name, "ui");
            // Services.GetLogger is static and shared, so it is restored in finally for other
            // tests.
            Func<ILog> previous = Services.GetLogger;
            Services.GetLogger = () => log;
            try
            {
                // The second argument becomes the logged message and the exception is attached to
                // it.
                string result = ExceptionWrapper.Wrap<string>(() => throw new InvalidOperationException("boom"), "LoadPage");

                // On failure the wrapper returns default(string), which is null.
                Assert.Null(result);
                var logged = Assert.Single(memory.GetEvents());
                Assert.Equal("LoadPage", logged.RenderedMessage);
                Assert.Equal("boom", logged.ExceptionObject.Message);
            }
            finally
            {
                Services.GetLogger = previous;
            }
        }

        [Fact]
        public void Wrap_WithoutLoggerSet_StillSwallowsTheException()
        {
            Func<ILog> previous = Services.GetLogger;
            // With no logger factory at all, Wrap must still swallow the exception and not throw.
            Services.GetLogger = null;
            try
            {
                Assert.Equal(0, ExceptionWrapper.Wrap<int>(() => throw new InvalidOperationException()));
                // The overload without a result is covered as well.
                ExceptionWrapper.Wrap(() => throw new InvalidOperationException());
            }
            finally
            {
                Services.GetLogger = previous;
            }
        }
    }
}
