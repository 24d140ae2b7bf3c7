/*
 * Bindable state for a custom cylinder entry: chosen weight, level and gas type as strings, a
 * selection flag, placeholder texts, picker value lists and weight limits.
 */
using System.Collections.Generic;

namespace ZendaTra.Core
{
    public class CustomCylinderViewItem : BaseViewItem
    {
        private string _weightInKg;
        private string _level;
        private string _gasTypeValue;
        private bool _isSelected;

        public string Title { get; set; }
        public string Subtitle { get; set; }        

        public string WeightInKgPlaceholder { get; set; }
        public string LevelPlaceholder { get; set; }
        public string GasTypeValuePlaceholder { get; set; }        

        public IList<string> LevelValues { get; set; }
        /// <summary>
        /// Weight choices are split into a whole-number part and a fractional part, held in
        /// separate lists.
        /// </summary>
        public IList<int> WeightPreCommaValues { get; set; }
        public IList<int> WeightAfterCommaValues { get; set; }
        public IList<string> GasTypeValues { get; set; }

        /// <summary>
        /// Only WeightInKg, Level, GasTypeValue and IsSelected raise property change notifications;
        /// the other properties are plain, so views bound to them do not refresh if they change
        /// after binding.
        /// </summary>
        public string WeightInKg
        {
            get { return _weightInKg; }
            set
            {
                // Notifies on every set, even when the new value equals the old one.
                _weightInKg = value;
                RaisePropertyChanged(() => WeightInKg);
            }
        }

        public string Level
        {
            get { return _level; }
            set
            {
                _level = value;
                RaisePropertyChanged(() => Level);
            }
        }

        public string GasTypeValue
        {
            get { return _gasTypeValue; }
            set
            {
                _gasTypeValue = value;
                RaisePropertyChanged(() => GasTypeValue);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public float MaxWeightValue { get; set; }
        public float MinWeightValue { get; set; }
    }
}
