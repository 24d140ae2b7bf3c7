/*
 * Logging contract with a settable on/off switch and tagged messages with extra arguments.
 */
namespace QuasaDex.Misc.Core.Logging
{
    public interface IQuasaDexLoggingService
    {
        bool LoggingEnabled { get; set; }

        void Log(string tag, string message, params object[] args);
    }
}
