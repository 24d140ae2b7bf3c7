/*
 * A text input field that gives up focus when the user finishes editing, either with the
 * keyboard's Done action or by releasing the back key while the keyboard is open. Done also hides
 * the soft keyboard.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;

namespace ZendaTra.UI.Droid
{
    public class FocusAwareEditText : TextInputEditText
    {
        public FocusAwareEditText(Context context) : base(context) { }

        public FocusAwareEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FocusAwareEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected FocusAwareEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            // The base handling runs first for every action; only Done adds clearing focus and
            // hiding the keyboard.
            base.OnEditorAction(actionCode);

            if (actionCode == ImeAction.Done)
            {
                ClearFocus();

                if (Context.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
                {
                    // Flags 0 hides the keyboard for this window with no further condition.
                    inputMethodManager.HideSoftInputFromWindow(WindowToken, 0);
                }
            }
        }

        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                ClearFocus();
                // Returning false leaves the back release unhandled, so the IME still receives it
                // and can close itself.
                return false;
            }

            // Every other key goes to the base OnKeyPreIme, so the IME still gets it.
            return base.OnKeyPreIme(keyCode, e);
        }
    }
}
