/*
 * List item for one predefined cylinder type, carrying its display name, image URL and numeric
 * bottle type. Only IsSelected raises a change notification, so selection can be toggled on an
 * item that is already bound. Changing the other three values after binding won't refresh the
 * view, because their setters raise nothing.
 */
namespace ZendaTra.Core
{
    public class BottleTypeViewItem : BaseViewItem
    {
        string _name;
        string _imageUrlString;
        int _bottleType;
        bool _isSelected;


        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public string ImageUrlString
        {
            get { return _imageUrlString; }
            set
            {
                _imageUrlString = value;
            }
        }

        public int BottleType
        {
            get { return _bottleType; }
            set
            {
                _bottleType = value;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
