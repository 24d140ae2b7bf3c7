/*
 * A ConstraintLayout that takes a touch gesture away from its children as soon as a fourth finger
 * touches down. For any other event it lets the children receive touches.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Android.Runtime;

namespace ZendaTra.UI.Droid
{
    public class InterceptableConstraintLayout : Android.Support.Constraints.ConstraintLayout
    {
        public InterceptableConstraintLayout(Context context) : base(context) {}

        public InterceptableConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) {}

        public InterceptableConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) {}

        protected InterceptableConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {}

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.PointerCount == 4 && ev.ActionMasked == MotionEventActions.PointerDown)
            {
                // Intercepting cancels the gesture for the child that held it and sends the
                // following events to this layout's own touch handling.
                return true;
            }

            return false;
        }
    }
}
