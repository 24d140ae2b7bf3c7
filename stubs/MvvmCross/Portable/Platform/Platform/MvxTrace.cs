// Stand-in for MvvmCross 5's trace (not served here): the statics and the IMvxTrace that the
// setup installs (by default one that writes to the console's error stream).
using System;

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, string message);
    }

    public class MvxConsoleTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, string message) => Console.Error.WriteLine("{0} {1}: {2}", level, tag, message);

        internal static string Format(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", args);
            }
        }
    }

    public static class MvxTrace
    {
        private const string DefaultTag = "mvx";

        /// <summary>Where every trace goes; the setup replaces it with the app's own.</summary>
        public static IMvxTrace Output { get; set; } = new MvxConsoleTrace();

        public static void Trace(string format, params object[] args) => TaggedTrace(DefaultTag, format, args);
        public static void Warning(string format, params object[] args) => TaggedWarning(DefaultTag, format, args);
        public static void Error(string format, params object[] args) => TaggedError(DefaultTag, format, args);
        /// <summary>
        /// The message goes to the output with no elapsed-time prefix, unlike MvvmCross 5, whose
        /// MvxTrace puts the seconds since start ahead of each message.
        /// </summary>
        public static void TaggedTrace(string tag, string format, params object[] args) => Output.Trace(MvxTraceLevel.Diagnostic, tag, MvxConsoleTrace.Format(format, args));
        public static void TaggedWarning(string tag, string format, params object[] args) => Output.Trace(MvxTraceLevel.Warning, tag, MvxConsoleTrace.Format(format, args));
        public static void TaggedError(string tag, string format, params object[] args) => Output.Trace(MvxTraceLevel.Error, tag, MvxConsoleTrace.Format(format, args));
    }
}
