/*
 * Lets a recycler view show several kinds of cells by mapping each cell view model's runtime type
 * to an item layout. The layout id also serves as the view type, so GetItemLayoutId hands it back
 * unchanged. Types that share a layout also share a view type, so a recycled row may be rebound
 * from a header cell to a map-settings header, or from one switch cell to another. Every cell kind
 * that is added needs an entry here.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// The item layout of each kind of cell, for the lists that mix kinds of cells.
    /// </summary>
    public class CellTemplateSelector : IMvxTemplateSelector
    {
        /// <summary>
        /// Matching is by exact type. A subclass of a listed view model is not found and needs its
        /// own entry.
        /// </summary>
        private static readonly Dictionary<Type, int> ItemLayouts = new Dictionary<Type, int>
        {
            { typeof(SectionHeaderCellViewModel), Resource.Layout.item_section_header },
            { typeof(MapSettingsHeaderCellViewModel), Resource.Layout.item_section_header },
            { typeof(HomeCellViewModel), Resource.Layout.item_home },
            { typeof(MenuHeaderCellViewModel), Resource.Layout.item_menu_header },
            { typeof(MenuItemCellViewModel), Resource.Layout.item_menu_item },
            { typeof(AlternatingInfoCellViewModel), Resource.Layout.item_alternating_info },
            { typeof(BasicTitleOnOffCellViewModel), Resource.Layout.item_title_switch },
            { typeof(MapSettingsSwitchCellViewModel), Resource.Layout.item_title_switch },
            { typeof(CameraContainerCellViewModel), Resource.Layout.item_camera },
            { typeof(DateTimeCellViewModel), Resource.Layout.item_date_time },
            { typeof(MapLegendCellViewModel), Resource.Layout.item_legend },
            { typeof(MapLegendImageCellViewModel), Resource.Layout.item_legend_image },
            { typeof(MapSettingsCheckCellViewModel), Resource.Layout.item_map_settings_check },
            { typeof(MapSettingsCheckVariableCellViewModel), Resource.Layout.item_map_settings_variable },
            { typeof(TimeControlsCellViewModel), Resource.Layout.item_title_value },
            { typeof(RWISInfoPlainCellViewModel), Resource.Layout.item_title_value },
            { typeof(RWISInfoSummaryCellViewModel), Resource.Layout.item_rwis_summary },
            { typeof(RouteAlertCellViewModel), Resource.Layout.item_route_alert },
            { typeof(RouteMaintCellViewModel), Resource.Layout.item_route_maint },
            { typeof(SegmentListingCellViewModel), Resource.Layout.item_segment },
            { typeof(TitleAndLargeEditableTextCellViewModel), Resource.Layout.item_large_text },
            { typeof(TruckApplicationCellViewModel), Resource.Layout.item_truck_application },
            { typeof(TruckDefaultCellViewModel), Resource.Layout.item_truck },
            { typeof(TwoEditableTextBoxCellViewModel), Resource.Layout.item_two_text_boxes },
        };

        public int GetItemViewType(object forItemObject)
        {
            // An unlisted type throws KeyNotFoundException, and a null item throws
            // NullReferenceException.
            return ItemLayouts[forItemObject.GetType()];
        }

        public int GetItemLayoutId(int fromViewType)
        {
            // This is an identity mapping because GetItemViewType already returned the layout id
            // itself.
            return fromViewType;
        }
    }
}
