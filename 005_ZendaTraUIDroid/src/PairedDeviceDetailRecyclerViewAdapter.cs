/*
 * Picks layouts for the paired device detail list. Section headers always use the generic base
 * type. Rows map DeviceDetailViewItem and DeviceEditViewItem to their own layouts, and anything
 * else falls back to the base type.
 */
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class PairedDeviceDetailRecyclerViewAdapter : NMSectionedRecyclerViewAdapter<MiretoListSectionViewItem<BaseViewItem>>
    {
        protected override int GetItemViewTypeForSectionHeader(int section)
        {
            return MiretoGenericRecyclerViewItem<BaseViewItem>.BaseItemType;
        }

        protected override int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            // The returned layout id doubles as the view type that the base adapter inflates.
            var item = GetItemForSectionAndRow(section, row);

            if (item is DeviceDetailViewItem)
            {
                return Resource.Layout.item_paired_device_detail;
            }
            
            if (item is DeviceEditViewItem)
            {
                return Resource.Layout.item_edit_paired_device_header;
            }

            return MiretoGenericRecyclerViewItem<BaseViewItem>.BaseItemType;
        }
    }
}
