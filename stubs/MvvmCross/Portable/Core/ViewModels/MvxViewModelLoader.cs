// Stand-in for MvvmCross 5's view-model loader (not served here): builds the view model of a
// request through the container, calls each public Init(...) with the request's parameters (one
// non-simple parameter is rebuilt from them, simple parameters are read by name) and then Start().
using System.Linq;
using System.Reflection;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            foreach (var init in request.ViewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == "Init"))
            {
                try
                {
                    init.Invoke(viewModel, init.GetParameters().Select(p => ReadArgument(p, request)).ToArray());
                }
                catch (TargetInvocationException e)
                {
                    // An exception thrown by Init is rethrown as that exception itself, unlike
                    // MvvmCross 5, whose loader wraps any failure in the view-model lifecycle in
                    // an MvxException.
                    throw e.InnerException;
                }
            }
            // Start runs straight after the Init calls with no saved state reloaded in between,
            // unlike MvvmCross 5, whose loader also takes a saved-state bundle and calls
            // ReloadState with it before Start.
            viewModel.Start();
            return viewModel;
        }

        private static object ReadArgument(ParameterInfo parameter, MvxViewModelRequest request)
        {
            string value;
            if (!MvxSimplePropertyDictionary.IsSimpleType(parameter.ParameterType))
            {
                var argument = System.Activator.CreateInstance(parameter.ParameterType);
                foreach (var property in parameter.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                  .Where(p => p.CanWrite && request.ParameterValues.ContainsKey(p.Name)))
                {
                    property.SetValue(argument, MvxSimplePropertyDictionary.ReadValue(request.ParameterValues[property.Name], property.PropertyType));
                }
                return argument;
            }
            if (request.ParameterValues.TryGetValue(parameter.Name, out value))
            {
                return MvxSimplePropertyDictionary.ReadValue(value, parameter.ParameterType);
            }
            return parameter.HasDefaultValue ? parameter.DefaultValue : MvxSimplePropertyDictionary.ReadValue(null, parameter.ParameterType);
        }
    }
}
