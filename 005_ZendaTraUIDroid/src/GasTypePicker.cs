/*
 * Dialog fragment that shows a list of strings as radio buttons and reports the chosen string when
 * OK is pressed. NewInstance packs the list and the current value into the fragment's Arguments
 * bundle, and OnCreateDialog reads them back before building the buttons. While the dialog is
 * open, _value follows the checked button through CheckedChange, and the OK handler passes _value
 * to OnValueSelected. Cancel closes the dialog without reporting anything.
 */
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using System;
using Android.OS;
using Android.Views;
using Android.App;
using System.Collections.Generic;
using ZendaTra.Core;
using System.Linq;
using MvvmCross.Binding.Droid.BindingContext;

namespace ZendaTra.UI.Droid
{
    public class GasTypePicker : MvxDialogFragment
    {
        /// <summary>
        /// Keys for the two entries in the Arguments bundle that NewInstance writes and
        /// OnCreateDialog reads.
        /// </summary>
        private const string ArgumentDisplayedValues = "arg_displayed_values";
        private const string ArgumentCurrentValue = "arg_current_value";

        private RadioGroup _radioGroup;
        /// <summary>
        /// Holds the created buttons in the same order as the displayed values, so index 0 is the
        /// first type.
        /// </summary>
        private IList<RadioButton> _radioButtons = new List<RadioButton>();
        private IList<string> _displayedValues;
        private string _value;

        /// <summary>
        /// Invoked only from the OK button, with the picked string.
        /// </summary>
        public EventHandler<PickerEventArgs> OnValueSelected;

        /// <summary>
        /// The inputs travel in the Arguments bundle, so OnCreateDialog reads them from there
        /// rather than from fields.
        /// </summary>
        public static GasTypePicker NewInstance(IList<string> displayedValues, string value)
        {
            var fragment = new GasTypePicker();
            var arguments = new Bundle();
            arguments.PutStringArrayList(ArgumentDisplayedValues, displayedValues);
            arguments.PutString(ArgumentCurrentValue, value);
            fragment.Arguments = arguments;
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // The binding context has to be set before BindingInflate is used below.
            EnsureBindingContextSet(savedState);

            _displayedValues = Arguments.GetStringArrayList(ArgumentDisplayedValues);
            _value = Arguments.GetString(ArgumentCurrentValue);

            var view = this.BindingInflate(Resource.Layout.dialog_gas_type_picker, null);
            InitializeView(view);

            var builder = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.gas_type)
                .SetView(view)
                .SetPositiveButton(Resource.String.ok, delegate
                {
                    // Reports _value as it stands when OK is pressed. With no displayed values
                    // this can be null.
                    OnValueSelected?.Invoke(this, new PickerEventArgs(_value));
                })
                .SetNegativeButton(Resource.String.cancel, delegate
                {
                });
            return builder.Create();
        }

        public ConfigureDeviceViewModel ConfigurationDeviceViewModel => (ConfigureDeviceViewModel)ViewModel;

        private void InitializeView(View view)
        {
            _radioGroup = view.FindViewById<RadioGroup>(Resource.Id.radio_group_gas_types);

            if (_displayedValues != null)
            {
                for (int i = 0; i < _displayedValues.Count; i++)
                {
                    // Inflates a radio button without attaching it, because attachToRoot is false.
                    // Only a root that really is a RadioButton gets added to the group.
                    if (this.BindingInflate(Resource.Layout.radio_button, (ViewGroup)_radioGroup, false) is RadioButton radioButton)
                    {
                        // A generated id lets the group report this button through CheckedId,
                        // which OnCheckedChanged maps back to the button.
                        radioButton.Id = View.GenerateViewId();
                        radioButton.Text = _displayedValues[i];
                        _radioButtons.Add(radioButton);
                        _radioGroup.AddView(radioButton);
                        // Matches by exact text, so a current value of "Air" checks only a button
                        // whose text is exactly "Air".
                        if (radioButton.Text == _value)
                        {
                            radioButton.Checked = true;
                        }
                    }
                }
            }

            // With no current value the first type is shown as checked and taken as the value, so
            // OK reports what is shown.
            if (_value == null && _radioButtons.Any())
            {
                _radioButtons[0].Checked = true;
                _value = _radioButtons[0].Text;
            }

            // Subscribed after the initial buttons are checked, so that initial checking does not
            // go through OnCheckedChanged.
            _radioGroup.CheckedChange += OnCheckedChanged;
        }

        private int GetIndexOfValue(string value)
        {
            if (value == null)
            {
                return 0;
            }

            int foundIndex;
            for (foundIndex = 0; foundIndex < _displayedValues.Count; foundIndex++)
            {
                if (_displayedValues[foundIndex] == value)
                {
                    break;
                }
            }

            if (foundIndex >= _displayedValues.Count)
                foundIndex = 0;

            return foundIndex;
        }

        private void OnCheckedChanged(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // Finds the newly checked button by id and takes its text as the value OK will report.
            var rb = _radioGroup.FindViewById<RadioButton>(e.CheckedId);
            _value = rb.Text;
        }

        /// <summary>
        /// Carries the chosen gas type string to OnValueSelected handlers.
        /// </summary>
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
