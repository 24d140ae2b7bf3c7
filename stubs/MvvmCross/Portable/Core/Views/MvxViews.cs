// Stand-in for MvvmCross 5's view contracts (not served here): a view with its view model, the
// views container that maps view-model types to view types, and the saved-state bundle of a view.
using System;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Core.Views
{
    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxView<TViewModel> : IMvxView where TViewModel : class, IMvxViewModel
    {
        new TViewModel ViewModel { get; set; }
    }

    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);

        /// <summary>The view type shown for the view-model type, or null.</summary>
        Type GetViewType(Type viewModelType);
    }

    public static class MvxViewExtensionMethods
    {
        /// <summary>
        /// The view model's state to keep: the simple properties of what each of its public
        /// parameterless SaveState() methods returns.
        /// </summary>
        public static IMvxBundle CreateSaveStateBundle(this IMvxView view)
        {
            var bundle = new MvxBundle();
            var viewModel = view.ViewModel;
            if (viewModel == null)
            {
                return bundle;
            }
            foreach (var method in viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                            .Where(m => m.Name == "SaveState" && m.GetParameters().Length == 0 && m.ReturnType != typeof(void)))
            {
                foreach (var pair in method.Invoke(viewModel, null).ToSimplePropertyDictionary())
                {
                    bundle.Data[pair.Key] = pair.Value;
                }
            }
            return bundle;
        }
    }
}
