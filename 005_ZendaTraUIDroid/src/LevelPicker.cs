/*
 * Dialog fragment that lets the user pick a level from display strings carrying a percent sign.
 * The caller passes the current value without the sign. The value is matched by appending "%", and
 * OK reports the selected string with every "%" removed. Example: with values "0%", "50%" and
 * "100%" and a current value of "50", the wheel starts at index 1, and choosing "100%" reports
 * "100". Cancel reports nothing.
 */
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using System;
using Android.OS;
using Android.Views;
using Android.App;
using Android.Content;
using Android.Graphics;
using System.Collections.Generic;
using ZendaTra.Core;
using System.Linq;
using MvvmCross.Binding.Droid.BindingContext;

namespace ZendaTra.UI.Droid
{
    public class LevelPicker : MvxDialogFragment
    {
        /// <summary>
        /// Keys for the Arguments bundle entries written by NewInstance and read in OnCreateDialog.
        /// </summary>
        private const string ArgumentDisplayedValues = "arg_displayed_values";
        private const string ArgumentCurrentValue = "arg_current_value";

        private NumberPicker _numberPickerLevel;
        private IList<string> _displayedValues;
        private string _value;

        /// <summary>
        /// Invoked only from the OK button, with the percent signs removed from the chosen value.
        /// </summary>
        public EventHandler<PickerEventArgs> OnValueSelected;

        public static LevelPicker NewInstance(IList<string> displayedValues, string value)
        {
            var fragment = new LevelPicker();
            var arguments = new Bundle();
            arguments.PutStringArrayList(ArgumentDisplayedValues, displayedValues);
            arguments.PutString(ArgumentCurrentValue, value);
            fragment.Arguments = arguments;
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // The binding context must be set before BindingInflate runs.
            EnsureBindingContextSet(savedState);

            _displayedValues = Arguments.GetStringArrayList(ArgumentDisplayedValues);
            _value = Arguments.GetString(ArgumentCurrentValue);

            var view = this.BindingInflate(Resource.Layout.dialog_level_picker, null);
            InitializeView(view);

            var builder = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.picker_level)
                .SetView(view)
                .SetPositiveButton(Resource.String.ok, delegate
                {
                    // Replace strips every "%" in the string, so "75%" is reported as "75".
                    OnValueSelected?.Invoke(this, new PickerEventArgs(_value.Replace("%", "")));
                })
                .SetNegativeButton(Resource.String.cancel, delegate
                {
                });
            return builder.Create();
        }

        public ConfigureDeviceViewModel ConfigurationDeviceViewModel => (ConfigureDeviceViewModel)ViewModel;

        private void InitializeView(View view)
        {
            _numberPickerLevel = view.FindViewById<NumberPicker>(Resource.Id.number_picker_level);
            // The wheel's numbers are indexes into the displayed strings. With five strings the
            // range is 0 to 4.
            _numberPickerLevel.SetDisplayedValues(_displayedValues.ToArray());
            _numberPickerLevel.MaxValue = _displayedValues.Count - 1;
            _numberPickerLevel.MinValue = 0;

            _numberPickerLevel.ValueChanged += OnPickerValueChanged;
            _numberPickerLevel.Value = GetIndexOfValue(_value);

            // Below API level 29 the colors are applied through the reflection helper. From 29 on,
            // NumberPicker's own SetTextColor is used.
            if ((int)Build.VERSION.SdkInt < 29)
            {
                _numberPickerLevel.ChangeEditTextColor(Context, Resource.Drawable.item_background_selected, Resource.Color.text_primary);
            }
            else
            {
                _numberPickerLevel.SetTextColor(Color.ParseColor("#000000"));
            }

            // Swaps the unsuffixed argument value for the displayed string at the wheel's index,
            // so "50" becomes "50%". This gives OK a suffix to strip, and an unmatched value falls
            // back to the first string.
            _value = _displayedValues[_numberPickerLevel.Value];
        }

        /// <summary>
        /// Performs a linear search. A null value, or a value with no match, yields index 0.
        /// </summary>
        private int GetIndexOfValue(string value)
        {
            if (value == null)
            {
                return 0;
            }

            int foundIndex;
            for (foundIndex = 0; foundIndex < _displayedValues.Count; foundIndex++)
            {
                // Compares against the value plus "%", because the displayed strings carry the
                // sign and the argument value does not.
                if (_displayedValues[foundIndex] == value + "%")
                {
                    break;
                }
            }
            if (foundIndex >= _displayedValues.Count)
                foundIndex = 0;

            return foundIndex;
        }

        private void OnPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // NewVal is an index into the displayed strings, so _value always holds a suffixed
            // display string.
            _value = _displayedValues[e.NewVal];
        }

        public class PickerEventArgs : EventArgs
        {
            public PickerEventArgs(string selectedValue)
            {
                SelectedValue = selectedValue;
            }

            public string SelectedValue { get; private set; }
        }
    }
}
