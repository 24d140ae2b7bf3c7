// Stand-in for MvvmCross 5's property-change base (not served here), written from this project's
// calls: RaisePropertyChanged by name and by expression. Where a main-thread dispatcher is
// registered the event is raised through it, as bound views expect.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            RaisePropertyChanged(member.Member.Name);
        }

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            Action raise = () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            IMvxMainThreadDispatcher dispatcher;
            if (Mvx.TryResolve(out dispatcher))
            {
                dispatcher.RequestMainThreadAction(raise);
            }
            else
            {
                raise();
            }
        }
    }
}
