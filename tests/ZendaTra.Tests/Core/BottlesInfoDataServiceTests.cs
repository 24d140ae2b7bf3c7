/*
 * Builds a throwaway SQLite file of bottle types, per-language texts and version rows, then wires
 * the table services and a German device culture into a fresh MvvmCross container and checks what
 * the constructed BottlesInfoDataService returns. The rows are written and the connection closed
 * before NMDatabaseService is handed the path, and Dispose deletes the file afterwards.
 */
using System;
using System.IO;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using QuasaDex.Data.Sqlite;
using SQLite;
using Xunit;
using ZendaTra.Core;

namespace ZendaTra.Tests.Core
{
    /// <summary>
    /// Bottle database queries over a small SQLite file, with the table services as the app's
    /// container joins them.
    /// </summary>
    [Collection("Mvx")]
    public class BottlesInfoDataServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name gives every test-class instance its own database file, so runs
        /// never share or inherit rows.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "zendatra-bottles-" + Guid.NewGuid() + ".db");

        /// <summary>
        /// Culture reporting German, which is why the assertions expect the "DE" text over the "EN"
        /// one for type 10.
        /// </summary>
        public class GermanCulture : AbstractNMDeviceCultureInfoService
        {
            public override string DeviceLanguage => "de";
            public override string DeviceCountry => "DE";
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void QueriesReadCountriesTypesTextsAndVersion()
        {
            // The using block closes this connection, so the data is on disk before the service
            // reads it.
            using (var connection = new SQLiteConnection(_path))
            {
                connection.CreateTable<BottleTypes>();
                connection.CreateTable<BottleTypeTexts>();
                connection.CreateTable<VersionInfo>();
                // The expected country list has only DE and AT, so this row with no country code
                // is not reported.
                connection.Insert(new BottleTypes { BottleType = 1, CountryCode = "" });
                connection.Insert(new BottleTypes { BottleType = 10, CountryCode = "DE", ImageURL = "http://127.0.0.1/11kg.png", BottleWeight = 11000, SortOrder = 2 });
                connection.Insert(new BottleTypes { BottleType = 11, CountryCode = "AT", SortOrder = 1 });
                // The expected order is type 10, then type 12, although type 12 has the lower
                // SortOrder.
                connection.Insert(new BottleTypes { BottleType = 12, CountryCode = "DE", SortOrder = 1 });
                connection.Insert(new BottleTypeTexts { Id = 1, BottleType = 10, LanguageCode = "EN", Text = "11 kg steel" });
                connection.Insert(new BottleTypeTexts { Id = 2, BottleType = 10, LanguageCode = "DE", Text = "11 kg Stahl" });
                // With versions "3" and "4" stored, GetDBVersion is expected to return "4".
                connection.Insert(new VersionInfo { DB_Version = "3", Date = "01.01.2023" });
                connection.Insert(new VersionInfo { DB_Version = "4", Date = "01.02.2024" });
            }
            // Resets the static container; the "Mvx" collection keeps these tests from running in
            // parallel with each other.
            MvxIoCProvider.Initialize();
            Mvx.RegisterSingleton<INMDatabaseService>(new NMDatabaseService(_path));
            Mvx.RegisterType<INMDeviceCultureInfoService, GermanCulture>();
            Mvx.RegisterType<IBottleTypeTableDataService, BottleTypesTableDataService>();
            Mvx.RegisterType<IBottleTypeTextTableDataService, BottleTypeTextTableDataService>();
            Mvx.RegisterType<IVersionInfoTableDataService, VersionInfoTableDataService>();
            // IocConstruct fills the constructor's parameters from the registrations above.
            var service = Mvx.IocConstruct<BottlesInfoDataService>();

            var germanTypes = service.GetBottleTypesWithCountryCode("DE");

            Assert.Equal(new[] { "DE", "AT" }, service.GetAllCountryCodes());
            Assert.Equal(new[] { 10, 12 }, new[] { germanTypes[0].BottleType, germanTypes[1].BottleType });
            Assert.Equal("11 kg Stahl", germanTypes[0].Text);
            Assert.Equal("http://127.0.0.1/11kg.png", germanTypes[0].ImageUrlString);
            // Type 12 has no text row, so its Text stays null.
            Assert.Null(germanTypes[1].Text);
            Assert.Equal(11000, service.GetBottleTypesByBottleType(10).BottleWeight);
            Assert.Equal("11 kg Stahl", service.GetBottleTypeTextByBottleType(10));
            Assert.Equal("4", service.GetDBVersion());
        }
    }
}
