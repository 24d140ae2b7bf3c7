// Stand-in for MvvmCross 5's data binding (not served here): one binding of a source property
// path on the data context to a target, through an optional value converter, following every
// INotifyPropertyChanged along the path; two-way where the target reports its changes and no
// converter stands between.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding
{
    public class MvxFullBinding : IDisposable
    {
        private readonly IMvxTargetBinding _target;
        private readonly string[] _path;
        private readonly IMvxValueConverter _converter;
        private object _dataContext;
        private INotifyPropertyChanged[] _observed = new INotifyPropertyChanged[0];
        private bool _updatingTarget;

        public MvxFullBinding(IMvxTargetBinding target, string sourcePath, IMvxValueConverter converter)
        {
            _target = target;
            // Each dot-separated segment is read as a plain property name. An indexed segment such
            // as Items[0] therefore finds no property here, while MvvmCross binds indexers.
            _path = string.IsNullOrEmpty(sourcePath) || sourcePath == "." ? new string[0] : sourcePath.Split('.');
            _converter = converter;
            _target.ValueChanged += OnTargetValueChanged;
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                Update();
            }
        }

        private void Update()
        {
            Unsubscribe();
            _observed = new INotifyPropertyChanged[_path.Length];

            object value = _dataContext;
            for (var i = 0; i < _path.Length && value != null; i++)
            {
                _observed[i] = value as INotifyPropertyChanged;
                if (_observed[i] != null)
                {
                    _observed[i].PropertyChanged += OnSourcePropertyChanged;
                }
                try
                {
                    value = FindProperty(value, _path[i])?.GetValue(value);
                }
                catch (TargetInvocationException e)
                {
                    // A source that cannot answer yet leaves the target as it is.
                    MvxTrace.Warning("Binding to {0} failed: {1}", string.Join(".", _path), e.InnerException?.Message);
                    return;
                }
            }

            if (_dataContext == null)
            {
                return;
            }
            if (_converter != null)
            {
                // The converter parameter is always null here, whereas MvvmCross passes the
                // ConverterParameter given in the binding text.
                value = _converter.Convert(value, _target.TargetType, null, CultureInfo.CurrentUICulture);
            }
            _updatingTarget = true;
            try
            {
                _target.SetValue(value);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = Array.IndexOf(_observed, sender);
            if (index >= 0 && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _path[index]))
            {
                Update();
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            // A converter turns off target-to-source updates here, while MvvmCross sends such
            // values back through the converter's ConvertBack.
            if (_updatingTarget || _path.Length == 0 || _converter != null)
            {
                return;
            }
            object owner = _dataContext;
            for (var i = 0; i < _path.Length - 1 && owner != null; i++)
            {
                owner = FindProperty(owner, _path[i])?.GetValue(owner);
            }
            var property = owner == null ? null : FindProperty(owner, _path[_path.Length - 1]);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            property.SetValue(owner, e.Value);
        }

        private static PropertyInfo FindProperty(object source, string name)
        {
            return source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        }

        private void Unsubscribe()
        {
            foreach (var observed in _observed)
            {
                if (observed != null)
                {
                    observed.PropertyChanged -= OnSourcePropertyChanged;
                }
            }
        }

        public void Dispose()
        {
            Unsubscribe();
            _target.ValueChanged -= OnTargetValueChanged;
            _target.Dispose();
        }
    }
}
