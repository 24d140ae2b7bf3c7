/*
 * Sectioned adapter for the paired devices list that chooses a row layout for each item. The
 * layout resource id itself serves as the view type, which DeviceViewItemDecorator relies on to
 * find device rows. Every section header uses the same header layout.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class PairedDevicesRecyclerViewAdapter : NMSectionedRecyclerViewAdapter<MiretoListSectionViewItem<BaseViewItem>>
    {
        protected override int GetItemViewTypeForSectionHeader(int section)
        {
            return Resource.Layout.mireto_base_section_header_view;
        }

        protected override int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            var item = GetItemForSectionAndRow(section, row);

            // The item is checked against each type in order. An item that matches none of these
            // four classes falls through to the value returned at the end.
            if(item is DeviceViewItem)
            {
                // In range uses the full card; every other state is shown as a missing device.
                if (((DeviceViewItem)item).State == DeviceViewItemState.InRangeWithoutConfiguration ||
                   ((DeviceViewItem)item).State == DeviceViewItemState.InRangeWithConfiguration)
                {
                    return Resource.Layout.paired_device_view;
                }

                else
                {
                    return Resource.Layout.missing_device_view;
                }
            }
            else if(item is AddNewDeviceTitleViewItem)
            {
                return Resource.Layout.add_new_device_view;
            }
            else if(item is EmptyLevelControlsViewItem)
            {
                return Resource.Layout.empty_level_controls_view;
            }
            else if(item is InfoViewItem)
            {
                return Resource.Layout.info_item_view;
            }

            return -23;
        }
    }
}
