using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.Droid.Helpers;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using Xunit;
using static MITEVEX.Constants.BusinessConstants;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The local store on a temporary database file, through Database's own methods. App.FileHelper
    /// is shared by the whole process: the tests run one after another (TestSetup.cs).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly string _folder;
        private readonly Database _database;

        public DatabaseTests()
        {
            // A fresh folder per test, so no test reads a database file left by another.
            _folder = Path.Combine(Path.GetTempPath(), "mitevex-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            // The platform's file helper, on a folder of this test's own.
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", _folder);
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            App.FileHelper = new FileHelper();
            _database = new Database(new DatabaseConnectionAndroid());
        }

        public void Dispose()
        {
            // Resets what the constructor and the tests set, so the next test starts with no
            // folder override and no logged user.
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", null);
            LoggedUser.user = null;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task CreateTablesAsyncCreatesEveryTable()
        {
            await _database.CreateTablesAsync();

            List<string> tables;
            using (var connection = new SQLite.SQLiteConnection(App.FileHelper.GetLocalFilePath("MITEVEX.db")))
            {
                tables = connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
            }
            // Internal sqlite_ tables are left out. The rest is sorted ordinally, so Phone.Tables
            // must list exactly these tables in ordinal order.
            Assert.Equal(Phone.Tables, tables.Where(t => !t.StartsWith("sqlite_")).OrderBy(t => t, StringComparer.Ordinal));
        }

        [Fact]
        public async Task UserIsStoredWithItsRolesAndReadBackWithThemOnOfflineLogin()
        {
            await _database.CreateTablesAsync();
            await _database.InsertUserAsync(new User
            {
                Login = "jdupont",
                PwdHash = "hash",
                Roles = new List<Role> { new Role { Value = UserRoleValue.TECHNICIAN, GeographicalUnit = "Section A" } }
            });
            // A later login stores the user again: the same row, with the roles it has now.
            await _database.InsertUserAsync(new User
            {
                Login = "jdupont",
                PwdHash = "hash",
                LastName = "DUPONT",
                Roles = new List<Role>
                {
                    new Role { Value = UserRoleValue.VALIDATOR, GeographicalUnit = GeographicalAccessLevel.ALL_SITES, OrganizationalUnit = "Entité 1" },
                    new Role { Value = UserRoleValue.MONO_SECTION_USER, GeographicalUnit = "Section B" }
                }
            });

            // The login is typed in another case than the stored one. The lookup is expected to
            // match it all the same.
            User user = await _database.GetUserByLoginAndPasswordAsync("JDupont", "hash");

            Assert.Equal("DUPONT", user.LastName);
            // The second insert updated the existing row rather than adding a user.
            Assert.Single(await _database.FindAllUsers());
            // The roles are replaced, not merged: TECHNICIAN is gone. They are sorted so the
            // stored order does not matter.
            Assert.Equal(new[] { UserRoleValue.MONO_SECTION_USER, UserRoleValue.VALIDATOR }, user.Roles.Select(r => r.Value).OrderBy(v => v));
            // Each stored role points at the stored user's local id.
            Assert.All(user.Roles, r => Assert.Equal(user.LocalId, r.UserId));
            Assert.Equal("Entité 1", user.Roles.Single(r => r.Value == UserRoleValue.VALIDATOR).OrganizationalUnit);
        }

        [Fact]
        public async Task OfflineLoginRefusesAnUnknownLogin()
        {
            await _database.CreateTablesAsync();
            await _database.InsertUserAsync(new User { Login = "jdupont", PwdHash = "hash", Roles = new List<Role>() });

            // An unknown login throws rather than returning null.
            await Assert.ThrowsAsync<UserNotFoundException>(() => _database.GetUserByLoginAndPasswordAsync("mmartin", "hash"));
        }

        [Fact]
        public async Task InstrumentIsStoredWithItsFavouriteLinkAndReadBack()
        {
            await _database.CreateTablesAsync();
            await _database.InsertUserAsync(new User { Login = "jdupont", PwdHash = "hash", Roles = new List<Role>() });
            User user = await _database.GetUserByLogin("jdupont");
            LoggedUser.user = user;

            await _database.InsertOrUpdateInstrument(new List<Instrument> { new Instrument { Marquage = "M1", ServerId = 1, Designation = "Balance", Sync_TimestampUpdate = 1 } });
            await _database.AssociateInstrumentsToUser(user.LocalId, new List<string> { "M1" });
            await _database.SetFavoritesForUser(user, new List<string> { "M1" });
            // A newer server copy of a stored instrument is merged into the stored one, read
            // with its users.
            int[] counts = await _database.InsertOrUpdateInstrument(new List<Instrument> { new Instrument { Marquage = "M1", ServerId = 1, Designation = "Balance 2", Sync_TimestampUpdate = 2 } });

            // Lowercase "m1" still finds the instrument stored as "M1".
            Instrument instrument = await _database.GetInstrumentByMarquageOrAncienMarquageOrIdCrisAsync("m1", ScanService.BarcodeTypeToSearch.All);

            Assert.Equal(new[] { 1, 1 }, counts);
            Assert.Equal("Balance 2", instrument.Designation);
            // The favourite link survives the merge with the newer server copy.
            Assert.True(instrument.Favorite);
            Assert.Equal(new[] { "M1" }, (await _database.GetAllFavorites(user.LocalId)).Select(i => i.Marquage));
        }
    }
}
