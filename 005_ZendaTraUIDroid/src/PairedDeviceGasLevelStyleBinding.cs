/*
 * Custom MvvmCross target binding that switches a TextView between the bold and regular base text
 * styles according to a bound boolean.
 */
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class PairedDeviceGasLevelStyleBinding : MvxAndroidTargetBinding
    {
        private readonly TextView _textView;

        public PairedDeviceGasLevelStyleBinding(TextView textView) : base(textView)
        {
            _textView = textView;
        }

        public override System.Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            // Any value that is not a bool, including null, leaves the current style unchanged.
            if(value is bool)
            {
                if((bool)value)
                {
                    // TextViewCompat is used so that the style also applies on older Android
                    // versions.
                    Android.Support.V4.Widget.TextViewCompat.SetTextAppearance(_textView, Resource.Style.BaseTextStyle_Bold);
                }
                else
                {
                    Android.Support.V4.Widget.TextViewCompat.SetTextAppearance(_textView, Resource.Style.BaseTextStyle);
                }
            }
        }
    }
}
