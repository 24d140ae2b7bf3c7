/*
 * MvvmCross target binding that sets an ImageView's drawable from an integer resource id. It loads
 * the drawable through AppCompatResources, so vector drawables work on older Android versions.
 */
using System;
using MvvmCross.Binding.Droid.Target;

namespace ZendaTra.UI.Droid
{
    public class ImageViewVectorDrawableBinding : MvxAndroidTargetBinding
    {
        private readonly Android.Widget.ImageView _imageView;

        public ImageViewVectorDrawableBinding(Android.Widget.ImageView imageView) : base(imageView)
        {
            _imageView = imageView;
        }

        public override Type TargetType
        {
            get { return typeof(int); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (value is int)
            {
                var resourceId = (int) value;
                // Zero and non-integer values leave the current image as it is rather than
                // clearing it.
                if (resourceId != 0)
                {
                    _imageView.SetImageDrawable(Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(_imageView.Context, resourceId));
                }
            }
        }
    }
}
