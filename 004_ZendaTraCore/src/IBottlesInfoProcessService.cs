/*
 * Offers part of the bottle lookups as enumerables: countries, bottle types per country and the
 * database version.
 */
using System.Collections.Generic;

namespace ZendaTra.Core
{
	public interface IBottlesInfoProcessService
	{
		IEnumerable<string> GetAllCountryCodes();

		IEnumerable<BottleInfoModel> GetBottleTypesWithCountryCode(string countryCode);

		string GetDBVersion();
	}
}
