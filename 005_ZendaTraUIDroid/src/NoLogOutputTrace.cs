using MvvmCross.Platform.Platform;

namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// Debug trace that writes nothing.
    /// </summary>
    public class NoLogOutputTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }
    }
}
