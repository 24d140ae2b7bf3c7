/*
 * Chooses a layout for each item in a sectioned about-this-app list and uses the layout resource
 * id itself as the view type. A header gets the section-header layout only when it is an
 * AboutThisAppHeaderViewItem with a non-blank title. Switch rows and title-and-description rows
 * each get their own layout.
 */
using QuasaDex.Core.Droid;
using System;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class AboutThisAppRecyclerViewAdapter : NMSectionedRecyclerViewAdapter<MiretoListSectionViewItem<BaseViewItem>>
    {
        /// <summary>
        /// Returned for headers and rows that match no layout. It is negative, so it stays apart
        /// from the layout ids used as view types.
        /// </summary>
        private const int NoBindingItemViewType = -23;

        protected override int GetItemViewTypeForSectionHeader(int section)
        {
            var item = GetItemForSectionHeader(section) as AboutThisAppHeaderViewItem;
            if (item != null && !String.IsNullOrWhiteSpace(item.Title))
            {
                return Resource.Layout.view_section_header;
            }

            return NoBindingItemViewType;
        }

        protected override int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            var item = GetItemForSectionAndRow(section, row);

            if (item is SwitchControlViewItem)
            {
                return Resource.Layout.view_about_this_app_row_switch_control;
            }

            if (item is TitleAndDescriptionViewItem)
            {
                return Resource.Layout.view_about_this_app_row_title_and_description;
            }

            return NoBindingItemViewType;
        }
    }
}
