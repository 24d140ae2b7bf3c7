// Stand-in for MvvmCross 5's target bindings (not served here): a target's property set by
// reflection and the registry of custom binding factories that a setup fills.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxConvertingTargetBinding : IMvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }

        public abstract Type TargetType { get; }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public void SetValue(object value)
        {
            if (Target != null)
            {
                SetValueImpl(Target, value);
            }
        }

        protected abstract void SetValueImpl(object target, object value);

        protected void FireValueChanged(object newValue)
        {
            ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>Sets a public property of the target, converting simple values to its type.</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly PropertyInfo _property;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo property) : base(target)
        {
            _property = property;
        }

        public override Type TargetType => _property.PropertyType;

        protected override void SetValueImpl(object target, object value)
        {
            _property.SetValue(target, Coerce(value, _property.PropertyType));
        }

        private static object Coerce(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }
            return Convert.ChangeType(value, type);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxPluginTargetBindingFactory
    {
        /// <summary>The binding for this target and name, or null where the factory does not serve it.</summary>
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly string _targetName;
        private readonly Func<TTarget, IMvxTargetBinding> _create;

        public MvxCustomBindingFactory(string targetName, Func<TTarget, IMvxTargetBinding> create)
        {
            _targetName = targetName;
            _create = create;
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            var typed = target as TTarget;
            return typed != null && targetName == _targetName ? _create(typed) : null;
        }
    }

    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    /// <summary>
    /// Registered factories are asked newest first; then a property of that name binds its value.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<IMvxPluginTargetBindingFactory> _factories = new List<IMvxPluginTargetBindingFactory>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            _factories.Insert(0, factory);
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            foreach (var factory in _factories)
            {
                var binding = factory.CreateBinding(target, targetName);
                if (binding != null)
                {
                    return binding;
                }
            }
            var property = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                return new MvxPropertyInfoTargetBinding(target, property);
            }
            // When neither a factory nor a writable property serves the name, this stub throws.
            // MvvmCross instead logs that it failed to create the target binding and carries on
            // without it.
            throw new InvalidOperationException("No target binding " + targetName + " on " + target.GetType().Name);
        }
    }
}
