/*
 * Thin layer over the bottle data service that forwards version and country code queries unchanged
 * and returns bottle lists ordered by SortOrder.
 */
using System;
using System.Collections.Generic;

namespace ZendaTra.Core
{
    public class BottlesInfoProcessService : IBottlesInfoProcessService
    {
        private readonly IBottlesInfoDataService _bottlesInfoDataService;

        public BottlesInfoProcessService(IBottlesInfoDataService bottlesInfoDataService)
        {
            _bottlesInfoDataService = bottlesInfoDataService;
        }

        public string GetDBVersion()
        {
            return _bottlesInfoDataService.GetDBVersion();
        }

        public IEnumerable<string> GetAllCountryCodes()
        {
            return _bottlesInfoDataService.GetAllCountryCodes();
        }

        public IEnumerable<BottleInfoModel> GetBottleTypesWithCountryCode(string countryCode)
        {
            var result = _bottlesInfoDataService.GetBottleTypesWithCountryCode(countryCode);

            return SortBottlesBySortOrder(result);
        }

        private IList<BottleInfoModel> SortBottlesBySortOrder(IList<BottleInfoModel> bottles)
        {
            // Copies into a new list so sorting never reorders the list the data service returned.
            var list = new List<BottleInfoModel>(bottles);

            // Sorts ascending by SortOrder; List.Sort is not stable, so bottles with equal
            // SortOrder may come out in any order.
            list.Sort((b1, b2) => b1.SortOrder.CompareTo(b2.SortOrder));

            return list;
        }
    }
}
