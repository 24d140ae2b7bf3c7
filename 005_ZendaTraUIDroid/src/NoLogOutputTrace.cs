using System;
using MvvmCross.Platform.Platform;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// Debug trace that writes nothing.
    /// </summary>
    public class NoLogOutputTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
        }
    }
}
