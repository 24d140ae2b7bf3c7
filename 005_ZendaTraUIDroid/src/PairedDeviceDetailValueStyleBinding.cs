/*
 * MvvmCross target binding that restyles a TextView from a bool. True applies the gray detail
 * value style and false applies the gray bold style. A non-bool value, including null, leaves the
 * current appearance unchanged.
 */
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using System;
using Android.Support.V4.Widget;

namespace ZendaTra.UI.Droid
{
    public class PairedDeviceDetailValueStyleBinding : MvxAndroidTargetBinding
    {
        private readonly TextView _textView;

        public PairedDeviceDetailValueStyleBinding(TextView textView) : base(textView)
        {
            _textView = textView;
        }

        /// <summary>
        /// Declares bool as the target type the binding expects.
        /// </summary>
        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            if (value is bool)
            {
                if ((bool)value)
                {
                    TextViewCompat.SetTextAppearance(_textView, Resource.Style.DetailViewValuesStyle_gray);
                }
                else
                {
                    TextViewCompat.SetTextAppearance(_textView, Resource.Style.DetailViewValuesStyle_gray_bold);
                }
            }
        }
    }
}
