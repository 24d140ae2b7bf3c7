/*
 * Recolors NumberPicker internals by reaching into private fields through Java reflection.
 * ChangeEditTextColor sets the wheel paint color and the text color of each EditText child, then
 * calls SetDividerColor with a fixed divider drawable. Reflection errors are written to the
 * MvvmCross trace and otherwise ignored, leaving the picker partly or fully unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Widget;
using Java.Lang.Reflect;
using MvvmCross.Platform.Platform;

namespace ZendaTra.UI.Droid
{
    public static class NumberPickerExtensionMethods
    {
        /// <summary>
        /// A null context returns before anything is changed, and that includes the divider.
        /// </summary>
        public static void ChangeEditTextColor(this NumberPicker numberPicker, Context context, int colorStateListResourceId, int colorResourceId)
        {
            if (context == null)
            {
                return;
            }

            // Both colors are resolved once from resources, before the loop over the children.
            var colorStateList = ContextCompat.GetColorStateList(context, colorStateListResourceId);
            var color = ContextCompat.GetColor(context, colorResourceId);
            var count = numberPicker.ChildCount;
            for (var i = 0; i < count; i++)
            {
                // Only EditText children are processed. For each one the wheel paint color is set
                // again along with that child's text color.
                if (!(numberPicker.GetChildAt(i) is EditText child))
                {
                    continue;
                }

                try
                {
                    // Reads the private mSelectorWheelPaint field. If it is missing,
                    // NoSuchFieldException is thrown and the child's text color below is skipped
                    // too.
                    var selectionDividerField = numberPicker.Class.GetDeclaredField("mSelectorWheelPaint");
                    selectionDividerField.Accessible = true;
                    ((Paint)selectionDividerField.Get(numberPicker)).Color = new Color(color);
                    child.SetTextColor(colorStateList)
                        ;
                    // Invalidate forces a redraw so the new paint color shows.
                    numberPicker.Invalidate();
                }
                catch (Java.Lang.NoSuchFieldException e)
                {
                    MvxTrace.TaggedTrace("setNumberPickerColor1", e.ToString() ?? "");
                }
                catch (Java.Lang.IllegalAccessException e)
                {
                    MvxTrace.TaggedTrace("setNumberPickerColor2", e.ToString() ?? "");
                }
                catch (Java.Lang.IllegalArgumentException e)
                {
                    MvxTrace.TaggedTrace("setNumberPickerColor3", e.ToString() ?? "");
                }
            }
            // The divider is always attempted after the loop with background_divider_dark,
            // whatever ids the caller passed.
            numberPicker.SetDividerColor(context, Resource.Drawable.background_divider_dark);
        }

        /// <summary>
        /// Scans the declared fields for one named mSelectionDivider. If there is no such field,
        /// the method does nothing.
        /// </summary>
        public static void SetDividerColor(this NumberPicker numberPicker, Context context, int drawableResourceId)
        {
            var pickerFields = numberPicker.Class.GetDeclaredFields();
            foreach (var mSelectionDivider in pickerFields)
            {
                if (mSelectionDivider.Name != "mSelectionDivider")
                {
                    continue;
                }

                // Makes the private field writable before it is assigned below.
                mSelectionDivider.Accessible = true;
                try
                {
                    mSelectionDivider.Set(numberPicker, ContextCompat.GetDrawable(context, drawableResourceId));
                }
                catch (Java.Lang.IllegalArgumentException e)
                {
                    MvxTrace.Trace("Failed to set Devider", e);
                }
                catch (Android.Content.Res.Resources.NotFoundException e)
                {
                    MvxTrace.Trace("Failed to set Devider", e);
                }
                catch (Java.Lang.IllegalAccessException e)
                {
                    MvxTrace.Trace("Failed to set Devider", e);
                }

                // Stops after the first field with that name, whether or not setting it succeeded.
                break;
            }
        }
    }
}
