/*
 * An image view that loads its image through the lazy-loading base class. It shows a fallback
 * drawable from the fallback_image XML attribute when loading fails or succeeds without producing
 * a drawable. The fallback is read in the constructors that take a context. When no attribute set
 * is given, or the JNI-handle constructor is used, it stays null, and showing it clears the image.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using System;
using QuasaDex.LazyLoading.Droid.Widgets;

namespace ZendaTra.UI.Droid
{
    [Register("zendatra.ui.droid.LazyLoadingFallbackImageView")]
    public class LazyLoadingFallbackImageView : NMLazyLoadingImageView
    {
        private Drawable _fallbackImageDrawable;

        public LazyLoadingFallbackImageView(Context context) : base(context)
        {
            Initialize(context);
        }

        public LazyLoadingFallbackImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public LazyLoadingFallbackImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public LazyLoadingFallbackImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        protected override void OnImageLoadingSucceeded()
        {
            base.OnImageLoadingSucceeded();

            // A successful load can still leave no drawable, so the fallback covers that case too.
            if (Drawable == null)
            {
                SetImageDrawable(_fallbackImageDrawable);
            }
        }

        protected override void OnImageLoadingFailed(Exception exception)
        {
            base.OnImageLoadingFailed(exception);

            SetImageDrawable(_fallbackImageDrawable);
        }

        private void Initialize(Context context, IAttributeSet attributes = null)
        {
            if (attributes != null)
            {
                var typedArray = context.ObtainStyledAttributes(attributes, Resource.Styleable.LazyLoadingFallbackImageView);

                // Only attributes actually set in XML are visited; the loop stops at the first
                // fallback_image match.
                for (var i = 0; i < typedArray.IndexCount; i++)
                {
                    var attr = typedArray.GetIndex(i);

                    if (attr == Resource.Styleable.LazyLoadingFallbackImageView_fallback_image)
                    {
                        _fallbackImageDrawable = typedArray.GetDrawable(attr);
                        break;
                    }
                }

                // Recycle hands the typed array back to the system once the attribute has been
                // read.
                typedArray.Recycle();
            }
        }
    }
}
