// Stand-in for MvvmCross 5's property-changed listener (not served here): runs an action when the
// source raises PropertyChanged for a property (or for all, with an empty name). The source holds
// the listener until it is disposed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MvvmCross.Core.ViewModels
{
    public class MvxPropertyChangedListener : IDisposable
    {
        private readonly INotifyPropertyChanged _source;
        private readonly List<KeyValuePair<string, Action>> _handlers = new List<KeyValuePair<string, Action>>();

        public MvxPropertyChangedListener(INotifyPropertyChanged source)
        {
            _source = source;
            _source.PropertyChanged += OnPropertyChanged;
        }

        public MvxPropertyChangedListener Listen<T>(Expression<Func<T>> property, Action handler)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            _handlers.Add(new KeyValuePair<string, Action>(member.Member.Name, handler));
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var handler in _handlers.ToArray())
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == handler.Key)
                {
                    handler.Value();
                }
            }
        }

        public void Dispose()
        {
            _source.PropertyChanged -= OnPropertyChanged;
            _handlers.Clear();
        }
    }
}
