// Stand-in for MvvmCross 5's Android target bindings (not served here): the base of the app's
// custom bindings and the default bindings layouts use: Text (two-way on an EditText), Checked
// (two-way), Visibility / Visible / Hidden, Click (a command that also enables the view) and an
// ImageView's DrawableName.
using System;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target)
        {
        }
    }

    public static class MvxAndroidTargetBindings
    {
        /// <summary>Registers the default bindings; other names fall back to the target's events and properties.</summary>
        public static void FillDefaults(IMvxTargetBindingFactoryRegistry registry)
        {
            // Only these seven names are registered here, while MvvmCross's own defaults register
            // many more, such as LongClick on a View; any of those is left to the fallback with
            // this stub.
            registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextTargetBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<CompoundButton>("Checked", view => new MvxCompoundButtonCheckedTargetBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityTargetBinding(view, null)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Visible", view => new MvxViewVisibilityTargetBinding(view, true)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Hidden", view => new MvxViewVisibilityTargetBinding(view, false)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Click", view => new MvxViewClickTargetBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<ImageView>("DrawableName", view => new MvxImageViewDrawableNameTargetBinding(view)));
        }
    }

    /// <summary>Shows the app's drawable of that name.</summary>
    public class MvxImageViewDrawableNameTargetBinding : MvxAndroidTargetBinding
    {
        public MvxImageViewDrawableNameTargetBinding(ImageView view) : base(view)
        {
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            var view = (ImageView)target;
            var name = value as string;
            view.SetImageResource(string.IsNullOrEmpty(name) ? 0 : view.Context.Resources.GetIdentifier(name, "drawable", view.Context.PackageName));
        }
    }

    /// <summary>A TextView's text; an EditText's typed text goes back to the source.</summary>
    public class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding
    {
        private readonly TextView _view;

        public MvxTextViewTextTargetBinding(TextView view) : base(view)
        {
            _view = view;
            if (view is EditText)
            {
                view.AfterTextChanged += OnAfterTextChanged;
            }
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            var text = value == null ? "" : value.ToString();
            if (_view.Text != text)
            {
                _view.Text = text;
            }
        }

        private void OnAfterTextChanged(object sender, EventArgs e)
        {
            FireValueChanged(_view.Text);
        }

        public override void Dispose()
        {
            _view.AfterTextChanged -= OnAfterTextChanged;
        }
    }

    public class MvxCompoundButtonCheckedTargetBinding : MvxAndroidTargetBinding
    {
        private readonly CompoundButton _view;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton view) : base(view)
        {
            _view = view;
            view.CheckedChange += OnCheckedChange;
        }

        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            _view.Checked = value is bool && (bool)value;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FireValueChanged(e.IsChecked);
        }

        public override void Dispose()
        {
            _view.CheckedChange -= OnCheckedChange;
        }
    }

    /// <summary>
    /// Visibility takes a ViewStates or a bool (true: Visible, false/null: Gone); Visible and Hidden
    /// take a bool that shows, or hides, the view.
    /// </summary>
    public class MvxViewVisibilityTargetBinding : MvxAndroidTargetBinding
    {
        private readonly View _view;
        private readonly bool? _visibleWhen;

        public MvxViewVisibilityTargetBinding(View view, bool? visibleWhen) : base(view)
        {
            _view = view;
            _visibleWhen = visibleWhen;
        }

        public override Type TargetType => _visibleWhen == null ? typeof(ViewStates) : typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            if (_visibleWhen == null && value is ViewStates)
            {
                _view.Visibility = (ViewStates)value;
                return;
            }
            var flag = value is bool && (bool)value;
            var visible = _visibleWhen == false ? !flag : flag;
            _view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    /// <summary>A click executes the command (when it can); the view is enabled while the bound command can execute.</summary>
    public class MvxViewClickTargetBinding : MvxAndroidTargetBinding
    {
        private readonly View _view;
        private ICommand _command;

        public MvxViewClickTargetBinding(View view) : base(view)
        {
            _view = view;
            view.Click += OnClick;
        }

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null)
            {
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            }
            _command = value as ICommand;
            if (_command != null)
            {
                _command.CanExecuteChanged += OnCanExecuteChanged;
            }
            OnCanExecuteChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// When the command is null, this stub leaves the view's Enabled state as it was, whereas
        /// MvvmCross's click binding disables the view when there is no command.
        /// </summary>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            if (_command != null)
            {
                _view.Enabled = _command.CanExecute(null);
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (_command != null && _command.CanExecute(null))
            {
                _command.Execute(null);
            }
        }

        public override void Dispose()
        {
            _view.Click -= OnClick;
            if (_command != null)
            {
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            }
        }
    }
}
