/*
 * Dialog for picking a weight to one decimal place, using two NumberPickers: one for the whole
 * part and one for tenths. NewInstance stores the minimum, maximum and current value in the
 * Arguments bundle. OnCreateDialog clamps the value into range and sets up the wheels. The tenths
 * wheel is narrowed at the smallest and largest whole numbers, and each wheel change recomputes
 * _value from both wheels. OK reports _value, and Cancel reports nothing.
 */
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Java.Lang.Reflect;
using ZendaTra.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform.Platform;

namespace ZendaTra.UI.Droid
{
    public class WeightPicker : MvxDialogFragment
    {
        /// <summary>
        /// Bundle keys that NewInstance writes and OnCreateDialog reads back.
        /// </summary>
        private const string ArgumentMinValue = "arg_min_value";
        private const string ArgumentMaxValue = "arg_max_value";
        private const string ArgumentCurrentValue = "arg_current_value";

        private int _maxIntegerValue;
        private int _minIntegerValue;
        /// <summary>
        /// _maxFractionValue is set to 9 in InitializeView. _minFractionValue is never assigned, so
        /// the tenths normally start at 0.
        /// </summary>
        private int _maxFractionValue;
        private int _minFractionValue;
        private NumberPicker _numberPickerInteger;
        private NumberPicker _numberPickerFraction;
        private float _minValue;
        private float _maxValue;
        /// <summary>
        /// The current weight, always kept equal to what the two wheels show once InitializeView
        /// has run.
        /// </summary>
        private float _value;

        /// <summary>
        /// Invoked only from the OK button, with the weight the wheels show.
        /// </summary>
        public EventHandler<PickerEventArgs> OnValueSelected;

        public static WeightPicker NewInstance(float minValue, float maxValue, float value)
        {
            var fragment = new WeightPicker();
            var arguments = new Bundle();
            arguments.PutFloat(ArgumentMinValue, minValue);
            arguments.PutFloat(ArgumentMaxValue, maxValue);
            arguments.PutFloat(ArgumentCurrentValue, value);
            fragment.Arguments = arguments;
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            EnsureBindingContextSet(savedState);

            _minValue = Arguments.GetFloat(ArgumentMinValue);
            _maxValue = Arguments.GetFloat(ArgumentMaxValue);
            _value = Arguments.GetFloat(ArgumentCurrentValue);

            // Clamps the starting value into range. With a minimum of 0.1 and a maximum of 50, a
            // value of 60 becomes 50 and 0 becomes 0.1.
            _value = Clamp(_value, _minValue, _maxValue);

            var view = this.BindingInflate(Resource.Layout.dialog_weight_picker, null);
            InitializeView(view);
            var builder = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.weight_picker_title)
                .SetView(view)
                .SetPositiveButton(Resource.String.ok, delegate
                {
                    OnValueSelected?.Invoke(this, new PickerEventArgs(_value));
                })
                .SetNegativeButton(Resource.String.cancel, delegate
                {
                });
            return builder.Create();
        }

        public ConfigureDeviceViewModel ConfigurationDeviceViewModel => (ConfigureDeviceViewModel)ViewModel;

        /// <summary>
        /// The maximum is checked first, then the minimum. A value already inside the range is
        /// returned unchanged.
        /// </summary>
        private float Clamp(float value, float min, float max)
        {
            if (value > max)
            {
                return max;
            }

            if (value < min)
            {
                return min;
            }

            return value;
        }

        private void InitializeView(View view)
        {
            _numberPickerInteger = view.FindViewById<NumberPicker>(Resource.Id.number_picker_weight_integer);
            // Below API level 29 colors go through the reflection helper. From 29 on, the picker's
            // SetTextColor is used.
            if ((int)Build.VERSION.SdkInt < 29)
            {
                _numberPickerInteger.ChangeEditTextColor(Context, Resource.Drawable.item_background_selected, Resource.Color.text_primary);
            }
            else
            {
                _numberPickerInteger.SetTextColor(Color.ParseColor("#000000"));
            }

            _numberPickerFraction = view.FindViewById<NumberPicker>(Resource.Id.number_picker_weight_fraction);
            if ((int)Build.VERSION.SdkInt < 29)
            {
                _numberPickerFraction.ChangeEditTextColor(Context, Resource.Drawable.item_background_selected, Resource.Color.text_primary);
            }
            else
            {
                _numberPickerFraction.SetTextColor(Color.ParseColor("#000000"));
            }

            // Casting truncates the fraction, so a maximum of 50 gives a top whole number of 50.
            _maxIntegerValue = (int)_maxValue;
            // The tenths wheel normally spans 0 to 9.
            _maxFractionValue = 9;
            // Likewise the whole wheel starts at the whole part of the minimum: 0 for 0.1.
            _minIntegerValue = (int)_minValue;

            _numberPickerInteger.MaxValue = _maxIntegerValue;
            _numberPickerInteger.MinValue = _minIntegerValue;
            _numberPickerFraction.MaxValue = _maxFractionValue;
            _numberPickerFraction.MinValue = _minFractionValue;

            // The values are set before the range is narrowed, so the tenths wheel is limited
            // according to the starting whole number; the value is then read back from the
            // wheels, so OK pressed untouched reports what they show.
            UpdatePickerValues();
            UpdatePickerRange();
            _value = GetPickersValue();

            // The handlers are attached after the initial setup, so they only react to the user's
            // changes.
            _numberPickerInteger.ValueChanged += OnPickerIntegerValueChanged;
            _numberPickerFraction.ValueChanged += OnPickerFractionValueChanged;
        }

        private void OnPickerIntegerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // The range is updated first because narrowing the tenths wheel can move its value.
            // For example, going from 49.7 up to 50 pins the tenths to 0, and _value then reads
            // 50.0.
            UpdatePickerRange();

            _value = GetPickersValue();
        }

        private void OnPickerFractionValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // A change to the tenths never affects the ranges. Only the combined value is
            // recomputed.
            _value = GetPickersValue();
        }

        private void UpdatePickerValues()
        {
            if (_numberPickerInteger == null || _numberPickerFraction == null)
            {
                return;
            }

            // Splits the value into a whole part and tenths, truncating: 2.5 gives 2 and 25 - 20 =
            // 5, and 2.57 also gives tenths of 5.
            var intValue = (int)_value;
            var fractionValue = (int)(_value * 10) - (intValue * 10);

            _numberPickerInteger.Value = intValue;
            _numberPickerFraction.Value = fractionValue;
        }

        private void UpdatePickerRange()
        {
            if (_numberPickerInteger == null || _numberPickerFraction == null)
            {
                return;
            }

            // At the largest whole number the tenths wheel is pinned to 0, so with a maximum of 50
            // the top weight is 50.0. This branch wins when the minimum and maximum share a whole
            // part.
            if (_numberPickerInteger.Value == _maxIntegerValue)
            {
                _numberPickerFraction.MaxValue = 0;
                _numberPickerFraction.MinValue = 0;
            }
            else if (_numberPickerInteger.Value == _minIntegerValue)
            {
                // At the smallest whole number the tenths start at the minimum's tenths, so with
                // a minimum of 0.1 the tenths wheel of 0 starts at 1.
                _numberPickerFraction.MaxValue = _maxFractionValue;
                _numberPickerFraction.MinValue = (int)(_minValue * 10) - (_minIntegerValue * 10);
            }
            else
            {
                // Every whole number between the two ends gets the full 0 to 9 tenths.
                _numberPickerFraction.MaxValue = _maxFractionValue;
                _numberPickerFraction.MinValue = _minFractionValue;
            }
        }

        private float GetPickersValue()
        {
            int integer = _numberPickerInteger.Value;
            int fraction = _numberPickerFraction.Value;

            // Combines the wheels as whole + tenths / 10, so 12 and 3 give 12.3.
            return integer + ((float)fraction / 10);
        }

        /// <summary>
        /// Carries the chosen weight as a float to OnValueSelected handlers.
        /// </summary>
        public class PickerEventArgs : EventArgs
        {
            public PickerEventArgs(float selectedValue)
            {
                SelectedValue = selectedValue;
            }

            public float SelectedValue { get; private set; }
        }
    }
}
