using System.Collections;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Core
{
    /// <summary>
    /// One section of a sectioned list: header, rows and footer. Replacing any of them raises a
    /// change of that property.
    /// </summary>
    public class NMSectionViewItem : MvxNotifyPropertyChanged
    {
        private object _header;
        private object _footer;
        private IEnumerable _items;

        public object Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        public object Footer
        {
            get { return _footer; }
            set
            {
                _footer = value;
                RaisePropertyChanged(nameof(Footer));
            }
        }

        public IEnumerable Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
    }
}
