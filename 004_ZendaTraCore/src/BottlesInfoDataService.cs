/*
 * Reads bottle types, their texts and the database version from local table services and shapes
 * them for callers. Bottle type rows are loaded on the first call that needs them and kept for the
 * life of the instance, while text and version rows are read again on every call. Texts are
 * matched to the device language after upper-casing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZendaTra.Core
{
    public class BottlesInfoDataService: IBottlesInfoDataService
    {
        private readonly IBottleTypeTableDataService _bottleTypeTableDataService;
        private readonly IBottleTypeTextTableDataService _bottleTypeTextTableDataService;
        private readonly IVersionInfoTableDataService _versionInfoTableDataService;
        private readonly INMDeviceCultureInfoService _deviceCultureInfoService;
        /// <summary>
        /// Stays null until LoadBottleTypesIfNecessary runs; after that it is reused, so rows added
        /// to the table later are not seen by this instance.
        /// </summary>
        private IList<BottleTypes> _bottleTypes;

        public BottlesInfoDataService(IBottleTypeTableDataService bottleTypeTableDataService,
            IBottleTypeTextTableDataService bottleTypeTextTableDataService,
            IVersionInfoTableDataService versionInfoTableDataService,
            INMDeviceCultureInfoService deviceCultureInfoService)
        {
            _bottleTypeTableDataService = bottleTypeTableDataService;
            _bottleTypeTextTableDataService = bottleTypeTextTableDataService;
            _versionInfoTableDataService = versionInfoTableDataService;
            _deviceCultureInfoService = deviceCultureInfoService;
        }

        public IList<string> GetAllCountryCodes()
        {
            LoadBottleTypesIfNecessary();

            // Null or empty codes are dropped and duplicates collapsed, so rows sharing a country
            // yield one entry.
            return _bottleTypes
                    .Select(bottleType => bottleType.CountryCode)
                    .Where(countryCode => !string.IsNullOrEmpty(countryCode))
                    .Distinct()
                    .ToArray();
        }

        public IList<BottleInfoModel> GetBottleTypesWithCountryCode(string countryCode)
        {
            var result = new List<BottleInfoModel>();

            LoadBottleTypesIfNecessary();

            var bottleTypeTexts = _bottleTypeTextTableDataService.GetAll();

            // The country match is exact and case-sensitive; a null countryCode matches only rows
            // whose code is null.
            foreach (var bottleTypesWithSelectedCountryModel in _bottleTypes.Where(x => x.CountryCode == countryCode))
            {
                // Text is the first text row for this bottle type whose language code equals the
                // upper-cased device language, for example device "de" matches "DE"; with no such
                // row, Text stays null.
                result.Add(new BottleInfoModel
                {
                    BottleType = bottleTypesWithSelectedCountryModel.BottleType,
                    SortOrder = bottleTypesWithSelectedCountryModel.SortOrder,
                    Text = bottleTypeTexts.Where(x => (x.BottleType == bottleTypesWithSelectedCountryModel.BottleType) &&
                        (x.LanguageCode == _deviceCultureInfoService.DeviceLanguage.ToUpper())).Select(x => x.Text).FirstOrDefault(),
                    ImageUrlString = bottleTypesWithSelectedCountryModel.ImageURL
                });
            }

            return result;
        }

        public BottleTypes GetBottleTypesByBottleType(int bottleType)
        {
            LoadBottleTypesIfNecessary();

            // First throws InvalidOperationException when no loaded row has this bottle type.
            return _bottleTypes.First(x => x.BottleType == bottleType);
        }


        public string GetBottleTypeTextByBottleType(int bottleType)
        {
            return _bottleTypeTextTableDataService.GetAll().Where(x => (x.BottleType == bottleType) &&
                        (x.LanguageCode == _deviceCultureInfoService.DeviceLanguage.ToUpper())).Select(x => x.Text).FirstOrDefault();
        }

        public string GetDBVersion()
        {
            return _versionInfoTableDataService.GetAll().LastOrDefault().DB_Version;
        }

        /// <summary>
        /// The three bottle-type queries call this before reading _bottleTypes.
        /// </summary>
        private void LoadBottleTypesIfNecessary()
        {
            if (_bottleTypes == null)
            {
                _bottleTypes = _bottleTypeTableDataService.GetAll();
            }
        }
    }
}
