/*
 * Flag-controlled trace logging. QuasaDexLoggingService formats the message with its args and
 * writes it through Mvx.Trace with a tag prefix. NMLog is a static front that forwards to the
 * registered service.
 */
using MvvmCross.Platform;

namespace QuasaDex.Misc.Core.Logging
{
    public class QuasaDexLoggingService : IQuasaDexLoggingService
    {
        public QuasaDexLoggingService()
        {
        }

        public bool LoggingEnabled { get; set; }

        public void Log(string tag, string message, params object[] args)
        {
            if (LoggingEnabled)
            {
                Mvx.Trace("[QuasaDex.{0}]: {1}", tag, string.Format(message, args));
            }
        }
    }

    public static class NMLog
    {
        private static IQuasaDexLoggingService _logService;

        private static IQuasaDexLoggingService LogService
        {
            // Resolves the service from the MvvmCross container on first use and caches it, so
            // registration must happen before the first NMLog call.
            get { return _logService ?? (_logService = Mvx.Resolve<IQuasaDexLoggingService>()); }
        }

        public static void Log(string tag, string message, params object[] args)
        {
            LogService.Log(tag, message, args);
        }
    }
}
