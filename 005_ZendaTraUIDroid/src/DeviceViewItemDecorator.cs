/*
 * Item decoration that puts margins around device cards in the paired devices list. Only rows
 * whose view type is the paired-device or missing-device layout get spacing. Each of those gets
 * top, left and right space, and only the last row of the whole list also gets bottom space, so
 * stacked cards are separated by a single gap. All other rows get zero offsets.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace ZendaTra.UI.Droid
{
    public class DeviceViewItemDecorator : RecyclerView.ItemDecoration
    {
        private readonly int _horizontalSpace;
        private readonly int _verticalSpace;

        public DeviceViewItemDecorator(int horizontalSpace, int verticalSpace)
        {
            _horizontalSpace = horizontalSpace;
            _verticalSpace = verticalSpace;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            var adapter = parent.GetAdapter();

            // The comparison below treats view types as layout resource ids, which is what
            // PairedDevicesRecyclerViewAdapter returns.
            var viewType = adapter.GetItemViewType(position);

            if (viewType == Resource.Layout.missing_device_view || viewType == Resource.Layout.paired_device_view)
            {
                outRect.Top = _verticalSpace;
                outRect.Left = _horizontalSpace;
                outRect.Right = _horizontalSpace;

                // For example, with 5 items only position 4 gets bottom space.
                if (position == adapter.ItemCount - 1)
                {
                    outRect.Bottom = _verticalSpace;
                }
                else
                {
                    outRect.Bottom = 0;
                }
            }
            else
            {
                outRect.Top = 0;
                outRect.Left = 0;
                outRect.Right = 0;
                outRect.Bottom = 0;
            }
        }
    }
}
