/*
 * MvvmCross target binding that restyles a TextView from a bool. True applies the detail value
 * style and false applies the normal bold style. Any non-bool value, including null, leaves the
 * text appearance as it was.
 */
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using System;
using Android.Support.V4.Widget;

namespace ZendaTra.UI.Droid
{
    public class PairedDeviceGasMassStyleBinding : MvxAndroidTargetBinding
    {
        private readonly TextView _textView;

        public PairedDeviceGasMassStyleBinding(TextView textView) : base(textView)
        {
            _textView = textView;
        }

        /// <summary>
        /// The target type reported to MvvmCross is bool.
        /// </summary>
        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            if (value is bool)
            {
                if ((bool)value)
                {
                    TextViewCompat.SetTextAppearance(_textView, Resource.Style.DetailViewValuesStyle);
                }
                else
                {
                    TextViewCompat.SetTextAppearance(_textView, Resource.Style.DetailViewValuesStyle_normal_bold);
                }
            }
        }
    }
}
