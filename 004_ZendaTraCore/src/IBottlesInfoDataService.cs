/*
 * Bottle data lookups: country codes, bottle types per country, a bottle's type and its text by
 * numeric type, and the database version.
 */
using System.Collections.Generic;

namespace ZendaTra.Core
{
	public interface IBottlesInfoDataService
    {
		IList<string> GetAllCountryCodes();
		IList<BottleInfoModel> GetBottleTypesWithCountryCode(string countryCode);
		BottleTypes GetBottleTypesByBottleType(int bottleType);
		string GetBottleTypeTextByBottleType(int bottleType);
		string GetDBVersion();
    }
}
