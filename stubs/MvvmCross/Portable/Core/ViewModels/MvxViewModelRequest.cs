// Stand-in for MvvmCross 5's navigation request and presentation hints (not served here): the
// view-model type and its parameters as a string dictionary.
using System;
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
            ParameterValues = new Dictionary<string, string>();
        }

        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValues ?? new Dictionary<string, string>();
        }

        public Type ViewModelType { get; set; }

        public IDictionary<string, string> ParameterValues { get; set; }
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }
}
