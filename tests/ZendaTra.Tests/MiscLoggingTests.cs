/*
 * Checks that NMLog.Log drops messages while the logging service is disabled and, once it is
 * enabled, formats the message and prefixes the tag before writing through MvxTrace. A recording
 * IMvxTrace temporarily replaces MvxTrace.Output, and NMLog's cached static service is cleared by
 * reflection before and after the test, so the singleton registered here is the one it uses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using QuasaDex.Misc.Core.Logging;
using Xunit;

namespace ZendaTra.Tests
{
    [Collection("Mvx")]
    public class MiscLoggingTests
    {
        private class RecordingTrace : IMvxTrace
        {
            /// <summary>
            /// Collects only message text; level and tag are ignored, so the "[QuasaDex.Tag]"
            /// prefix in the assertion must come from NMLog.
            /// </summary>
            public readonly List<string> Lines = new List<string>();

            public void Trace(MvxTraceLevel level, string tag, Func<string> message) => Lines.Add(message());
            public void Trace(MvxTraceLevel level, string tag, string message) => Lines.Add(message);
            /// <summary>
            /// Applies the arguments here so recorded lines can be compared as final strings.
            /// </summary>
            public void Trace(MvxTraceLevel level, string tag, string message, params object[] args) => Lines.Add(string.Format(message, args));
        }

        [Fact]
        public void NMLog_WritesTaggedFormattedLineThroughMvxTrace_OnlyWhenEnabled()
        {
            MvxIoCProvider.Initialize();
            // NMLog keeps the service it resolved first in a static; clear it so this container's is used.
            var cachedService = typeof(NMLog).GetField("_logService", BindingFlags.NonPublic | BindingFlags.Static);
            cachedService.SetValue(null, null);
            var service = new QuasaDexLoggingService();
            Mvx.RegisterSingleton<IQuasaDexLoggingService>(service);
            var trace = new RecordingTrace();
            var previousOutput = MvxTrace.Output;
            MvxTrace.Output = trace;
            try
            {
                // Logging starts disabled, so this line must not be recorded.
                NMLog.Log("Tag", "hidden {0}", 1);
                service.LoggingEnabled = true;
                NMLog.Log("Tag", "loaded {0} of {1}", 2, 3);
            }
            finally
            {
                // Restored in finally so later tests neither write into this recorder nor reuse
                // this cached service, even if logging throws.
                MvxTrace.Output = previousOutput;
                cachedService.SetValue(null, null);
            }

            Assert.Equal(new[] { "[QuasaDex.Tag]: loaded 2 of 3" }, trace.Lines);
        }
    }
}
