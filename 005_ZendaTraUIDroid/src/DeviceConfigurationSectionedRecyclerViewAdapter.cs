/*
 * Turns device configuration list items into layout ids, which also serve as view types, and
 * builds a special holder for the custom cylinder row. That holder raises weight, level and
 * gas-type picker events when its three edit fields are clicked. The adapter's three public
 * handler fields and its item click handlers are copied into each holder at the moment the holder
 * is created. The owner must therefore assign them before rows are created, because later changes
 * do not reach existing holders.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class DeviceConfigurationSectionedRecyclerViewAdapter : NMSectionedRecyclerViewAdapter<MiretoListSectionViewItem<BaseViewItem>>
    {
        public EventHandler OpenWeightPicker;
        public EventHandler OpenLevelPicker;
        public EventHandler OpenGasTypePicker;

        /// <summary>
        /// The type checks run in order and the first match wins. Any item that matches none of
        /// them falls back to the generic base item type, which the base adapter handles.
        /// </summary>
        protected override int GetItemViewTypeForSectionAndRow(int section, int row)
        {
            var item = GetItemForSectionAndRow(section, row);

            if (item is SelectCountryViewItem)
            {
                return Resource.Layout.item_country_select;
            }

            if (item is BottleTypeHeaderViewItem)
            {
                return Resource.Layout.item_bottletype_header;
            }

            if (item is BottleTypeViewItem)
            {
                return Resource.Layout.item_bottletype;
            }

            if (item is CustomCylinderViewItem)
            {
                return Resource.Layout.item_custom_bottletype;
            }

            return MiretoGenericRecyclerViewItem<BaseViewItem>.BaseItemType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == Resource.Layout.item_custom_bottletype)
            {
                // Each custom holder gets its own binding context, built from the parent's context
                // and the shared layout inflater holder.
                var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
                // Click and LongClick take the adapter's current ItemClick and ItemLongClick
                // values at creation time.
                var holder = new CustomCylinderViewHolder(InflateViewForHolder(parent, viewType, bindingContext), bindingContext)
                {
                    Click = ItemClick,
                    LongClick = ItemLongClick,
                };
                // += combines the delegate the adapter field holds right now. If the field is
                // null, nothing is attached, and assigning the field later does not update this
                // holder.
                holder.OpenWeightPicker += OpenWeightPicker;
                holder.OpenLevelPicker += OpenLevelPicker;
                holder.OpenGasTypePicker += OpenGasTypePicker;
                return holder;
            }

            // Every view type other than the custom cylinder row is built by the base adapter.
            return base.OnCreateViewHolder(parent, viewType);
        }

        /// <summary>
        /// Forwards clicks on the weight, level and gas-type edit fields as separate events. The
        /// holder itself, not the clicked EditText, is the sender.
        /// </summary>
        internal class CustomCylinderViewHolder : MvxRecyclerViewHolder
        {
            private EditText WeightInKgEditText;
            private EditText LevelEditText;
            private EditText GasTypeValueEditText;
            public EventHandler OpenWeightPicker;
            public EventHandler OpenLevelPicker;
            public EventHandler OpenGasTypePicker;

            public CustomCylinderViewHolder(View itemView, MvxAndroidBindingContext mvxAndroidBindingContext) : base(itemView, mvxAndroidBindingContext)
            {
                // The three fields are looked up by id in the inflated item_custom_bottletype
                // view.
                WeightInKgEditText = itemView.FindViewById<EditText>(Resource.Id.weight_kg_value);
                LevelEditText = itemView.FindViewById<EditText>(Resource.Id.level_value);
                GasTypeValueEditText = itemView.FindViewById<EditText>(Resource.Id.gas_type_value);

                this.WeightInKgEditText.Click += OnWeightClick;
                this.LevelEditText.Click += OnLevelClick;
                this.GasTypeValueEditText.Click += OnGasTypeClick;
            }

            private void OnWeightClick(object sender, EventArgs args)
            {
                // Handlers receive the holder as sender and empty event args. With no handler
                // attached, the click is ignored.
                OpenWeightPicker?.Invoke(this, EventArgs.Empty);
            }

            private void OnLevelClick(object sender, EventArgs args)
            {
                OpenLevelPicker?.Invoke(this, EventArgs.Empty);
            }

            private void OnGasTypeClick(object sender, EventArgs args)
            {
                OpenGasTypePicker?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
