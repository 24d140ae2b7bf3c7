// Stand-in for MvvmCross 5's binding contexts (not served here), written from this project's
// calls: a data context that every binding of a view follows, and the fluent binding sets.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxFullBinding> _bindings = new List<MvxFullBinding>();
        private object _dataContext;

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToArray())
                {
                    binding.DataContext = value;
                }
            }
        }

        /// <summary>Binds a target to the data context as a local:MvxBind text says.</summary>
        public void Bind(object target, string bindingText)
        {
            foreach (var description in MvxBindingDescription.Parse(bindingText))
            {
                Bind(target, description.TargetName, description.SourcePath, description.ConverterName);
            }
        }

        public void Bind(object target, string targetName, string sourcePath, string converterName = null)
        {
            var targetBinding = Mvx.Resolve<IMvxTargetBindingFactoryRegistry>().CreateBinding(target, targetName);
            var converter = converterName == null ? null : Mvx.Resolve<IMvxValueConverterLookup>().Find(converterName);
            var binding = new MvxFullBinding(targetBinding, sourcePath, converter);
            _bindings.Add(binding);
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
            {
                binding.Dispose();
            }
            _bindings.Clear();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget owner)
            where TOwningTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(owner);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<Action<MvxBindingContext>> _descriptions = new List<Action<MvxBindingContext>>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget target)
        {
            // Only For and To reach the binding made here, so it has no converter and no mode.
            // MvvmCross's fluent description also offers WithConversion and the binding modes.
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>();
            _descriptions.Add(context => context.Bind(target, description.TargetName, description.SourcePath));
            return description;
        }

        public void Apply()
        {
            var context = (MvxBindingContext)_owner.BindingContext;
            foreach (var description in _descriptions)
            {
                description(context);
            }
            _descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        internal string TargetName { get; private set; }
        internal string SourcePath { get; private set; } = "";

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            TargetName = MemberPath(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            SourcePath = MemberPath(sourceProperty.Body);
            return this;
        }

        private static string MemberPath(Expression expression)
        {
            var unary = expression as UnaryExpression;
            var member = (unary != null ? unary.Operand : expression) as MemberExpression;
            if (member == null)
            {
                return "";
            }
            var parent = MemberPath(member.Expression);
            return parent.Length == 0 ? member.Member.Name : parent + "." + member.Member.Name;
        }
    }

    /// <summary>Makes a binding context the current one while a view is inflated and bound.</summary>
    public class MvxBindingContextStackRegistration<TBindingContext> : IDisposable
    {
        [ThreadStatic]
        private static Stack<TBindingContext> _stack;

        public MvxBindingContextStackRegistration(TBindingContext context)
        {
            (_stack ?? (_stack = new Stack<TBindingContext>())).Push(context);
        }

        public static TBindingContext Current => _stack != null && _stack.Count > 0 ? _stack.Peek() : default(TBindingContext);

        public void Dispose()
        {
            _stack.Pop();
        }
    }
}
