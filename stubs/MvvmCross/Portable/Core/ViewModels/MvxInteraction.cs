// Stand-in for MvvmCross 5's interaction (not served here): the view model raises it and the view
// handles Requested.
using System;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            Requested?.Invoke(this, EventArgs.Empty);
        }
    }
}
