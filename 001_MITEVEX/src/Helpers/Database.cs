/*
 * Keeps the app's local SQLite store behind a single async connection, opened in the constructor
 * from a file in the platform's local folder. CreateTablesAsync creates every model table.
 * StartMigration brings an existing store up to DATABASE_VERSION by running the matching
 * _upgrade_N methods, and records each finished step in a text file. The other methods read and
 * write instruments, user–instrument links, sync data, connections, utilizations, scans,
 * interventions, inventory, preferences and notifications. Many of them build SQL with
 * SqlQueryBuilder and send it through the ExecuteQuery helpers, which bind the collected
 * parameters. Several user-scoped queries need LoggedUser.user to be set and stored locally.
 */
using System;
using MITEVEX.Models;
using System.Threading.Tasks;
using SQLite.Net.Async;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Models.InterventionRequest;
using System.Reflection;
using MITEVEX.Models.Settings;
using MITEVEX.Exceptions;
using MITEVEX.Helpers.Interfaces;
using static MITEVEX.Services.ScanService;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// Every method works through the one connection held in the database field; a method keeps no
    /// other state between calls.
    /// </summary>
    public class Database : IDatabase
    {

        #region String Migration versions
        // OTA Migration system
        private const int DATABASE_VERSION = 6;
        /// <summary>
        /// Name of the local text file that holds the last schema version applied, as a decimal
        /// string.
        /// </summary>
        private const string DATABASE_VERSION_FILENAME = "database.version";

        /// <summary>
        /// Current database file name
        /// </summary>
        private const string DATABASE_FILENAME = "MITEVEX.db";
        #endregion


        #region Fields

        /// <summary>
        /// Database connection store
        /// </summary>
        readonly SQLiteAsyncConnection database;


        /// <summary>
        /// The path comes from App.FileHelper and the platform-specific connection from
        /// databaseConnection, so the same class serves every platform.
        /// </summary>
        public Database(IDatabaseConnection databaseConnection)
        {
            // Any failure in resolving the path or opening the connection is thrown again to the
            // caller, and no Database instance is created.
            try
            {
                // Create new instance of SQLiteAsyncConnection based on current platform
                string databasePath = App.FileHelper.GetLocalFilePath(DATABASE_FILENAME);

                database = databaseConnection.GetDatabaseConnection(databasePath);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        #endregion

        #region database update/migration
        /// <summary>
        /// Create database tables. 
        /// </summary>
        /// <returns></returns>
        public async Task CreateTablesAsync()
        {
            // Each call creates the table for one model type when it is absent; the call order has
            // no dependency between tables.
            await database.CreateTableAsync<Instrument>();
            await database.CreateTableAsync<User>();
            await database.CreateTableAsync<InstrumentUser>();
            await database.CreateTableAsync<Role>();
            await database.CreateTableAsync<Connection>();
            await database.CreateTableAsync<InstrumentInstrumentsUpdate>();
            await database.CreateTableAsync<InstrumentAttr>();
            await database.CreateTableAsync<InstrumentsUpdate>();
            await database.CreateTableAsync<Utilization>();
            await database.CreateTableAsync<Scan>();
            await database.CreateTableAsync<ScanCounter>();
            await database.CreateTableAsync<Intervention>();
            await database.CreateTableAsync<InterventionRequestIntrument>();
            await database.CreateTableAsync<InterventionRequestSupplierProperties>();
            await database.CreateTableAsync<InterventionRequestDispatchPropertiesCoordinates>();
            await database.CreateTableAsync<InterventionRequestDispatchProperties>();
            await database.CreateTableAsync<InterventionRequestModel>();
            await database.CreateTableAsync<InstrumentsInventory>();
            await database.CreateTableAsync<PreferencesInterventionRequest>();
            await database.CreateTableAsync<InstrumentNotifications>();
            await database.CreateTableAsync<IneligibleMarquage>();
        }

        /// <summary>
        /// The stored version is read first. A missing or empty version file marks a fresh install,
        /// so it is stamped with the current version and no upgrade runs.
        /// </summary>
        public async Task StartMigration()
        {
            // get the version of the app's database
            string versionDb = await App.FileHelper.LoadTextFile(DATABASE_VERSION_FILENAME);
            // if no version, set migration version current to avoid migration on newly installed app
            if (String.IsNullOrEmpty(versionDb))
            {
                // A new install already gets tables from the current models, so replaying older
                // upgrades on it would only drop and recreate them.
                await _setDatabaseVersionInLocaleStorage(DATABASE_VERSION);
                return;
            }

            // int.Parse throws on text that is not a plain integer, which stops the migration
            // before any table is touched.
            int currentVersion = int.Parse(versionDb);
            // Do nothing, if the database is this current version
            if (currentVersion == DATABASE_VERSION)
            {
                return;
            }

            // Reflection collects the private upgrade methods by name, so the version number in a
            // method's name is what ties it to a step.
            List<MethodInfo> upgradeMethods = this.GetType().GetTypeInfo().DeclaredMethods
                                                 .Where(m => m.Name.Contains("_upgrade")).ToList();
            // The steps run in version order and the file is saved after each one. For example, a
            // stored "4" runs _upgrade_5, saves 5, runs _upgrade_6 and saves 6; if step 6 fails,
            // the next start resumes from 5.
            for (int i = currentVersion + 1; i <= DATABASE_VERSION; i++)
            {
                // run the upgrade method
                await (Task)upgradeMethods.Where(m => m.Name.Contains("_upgrade" + "_" + i))
                                    .FirstOrDefault()?.Invoke(this, null);

                //save new version
                await _setDatabaseVersionInLocaleStorage(i);
            }
        }

        /// <summary>
        /// Drops InstrumentsInventory and rebuilds it from the current model, which discards its
        /// rows.
        /// </summary>
        private async Task _upgrade_2()
        {
            await database.ExecuteAsync("DROP TABLE InstrumentsInventory;");
            await database.CreateTableAsync<InstrumentsInventory>();
        }

        /// <summary>
        /// Same drop-and-recreate of InstrumentsInventory as version 2, applied again for schema
        /// version 3.
        /// </summary>
        private async Task _upgrade_3()
        {
            await database.ExecuteAsync("DROP TABLE InstrumentsInventory;");
            await database.CreateTableAsync<InstrumentsInventory>();
        }

        /// <summary>
        /// Removes ScanHistoryModel, then rebuilds Scan from the current model; the existing scan
        /// rows are discarded.
        /// </summary>
        private async Task _upgrade_4()
        {
            await database.ExecuteAsync("DROP TABLE ScanHistoryModel;");
            await database.ExecuteAsync("DROP TABLE Scan;");
            await database.CreateTableAsync<Scan>();
        }

        /// <summary>
        /// Rebuilds Instrument from the current model, which empties the local instrument table
        /// until it is filled again.
        /// </summary>
        private async Task _upgrade_5()
        {
            await database.ExecuteAsync("DROP TABLE Instrument;");
            await database.CreateTableAsync<Instrument>();
        }

        /// <summary>
        /// Second drop-and-recreate of Instrument, for schema version 6.
        /// </summary>
        private async Task _upgrade_6()
        {
            await database.ExecuteAsync("DROP TABLE Instrument;");
            await database.CreateTableAsync<Instrument>();
        }

        /// <summary>
        /// Overwrites the version file with the given number; StartMigration reads this value on
        /// the next start.
        /// </summary>
        private async Task _setDatabaseVersionInLocaleStorage(int version)
        {
            await App.FileHelper.SaveTextFile(DATABASE_VERSION_FILENAME, version.ToString());
        }
        #endregion

        #region MITEVEX requests methods
        /// <summary>
        /// Only the Marquage column is selected, so every other property of the returned
        /// instruments keeps its default value.
        /// </summary>
        public async Task<List<Instrument>> GetAllInstruments()
        {
            return await database.QueryAsync<Instrument>("SELECT Marquage FROM Instrument");
        }

        /// <summary>
        /// Reads the user's InstrumentUser rows and returns their InstrumentId values; these hold
        /// instrument marquages, as the joins on i.Marquage = iu.InstrumentId elsewhere show.
        /// </summary>
        public async Task<List<string>> GetUserMarquages(int userId)
        {
            return (from instrument in await database.Table<InstrumentUser>().Where(iu => iu.UserId == userId).ToListAsync() select instrument.InstrumentId).ToList();
        }

        /// <summary>
        /// Sets Favorite to 1 on this user's links whose InstrumentId is in the list. Links outside
        /// the list are not reset, so this only ever adds favorites.
        /// </summary>
        public async Task SetFavoritesForUser(User user, List<string> marquages)
        {
            var SQL = new SqlQueryBuilder("UPDATE InstrumentUser SET Favorite = 1");
            SQL.AddWhere(SqlExpressionCompiler.Equal("UserId"), user.LocalId);
            // The IN clause gets one placeholder per marquage, and the array supplies the values
            // in the same order.
            SQL.AddWhere(SqlExpressionCompiler.In("InstrumentId", marquages.Count()), marquages.ToArray());
            await ExecuteQuery(SQL.Build());
        }

        /// <summary>
        /// The WHERE conditions on iu columns drop instruments that have no link row, so only
        /// instruments this user has marked as favorite are returned.
        /// </summary>
        public async Task<List<Instrument>> GetAllFavorites(int userId)
        {
            var SQL = new SqlQueryBuilder("SELECT * FROM Instrument i LEFT JOIN InstrumentUser iu ON i.Marquage = iu.InstrumentId");
            SQL.AddWhere(SqlExpressionCompiler.Equal("UserId"), userId);
            SQL.AddWhere(SqlExpressionCompiler.Equal("iu.Favorite"), 1);
            return await ExecuteQuery<Instrument>(SQL.Build());
        }

        /// <summary>
        /// Returns the user's link for this marquage, or null when there is none; the InstrumentId
        /// comparison is exact, so case matters.
        /// </summary>
        public async Task<InstrumentUser> GetUserInstrumentByMarquage(int userId, string marquage)
        {
            var list = await database.Table<InstrumentUser>().Where(iu => iu.UserId == userId && iu.InstrumentId == marquage).ToListAsync();
            if (list.Any())
                return list[0];
            return null;
        }

        #endregion
        #region Sync

        /// <summary>
        /// Updates each item by its primary key and returns the number of rows changed.
        /// </summary>
        public async Task<int> UpdateAllAsync(System.Collections.IEnumerable items)
        {
            try
            {
                return await database.UpdateAllAsync(items);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Rows flagged as changed locally (Sync_Updated) but not yet sent (Sync_Sent) are loaded
        /// with their children, because the whole object graph is pushed.
        /// </summary>
        public async Task<List<T>> GetItemsToPush<T>() where T : Synchronizable
        {
            try
            {
                return await database.GetAllWithChildrenAsync<T>(i => i.Sync_Updated == true && i.Sync_Sent == false, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Get last Update Activity for a specific Instrument
        /// </summary>
        /// <param name="instrument">The instrument target</param>
        /// <returns>The last activity done on the instrument</returns>
        public async Task<InstrumentsUpdate> GetLastUpdate(Instrument instrument)
        {
            try
            {
                // ServerId is read once so the filter below compares each update against a fixed
                // value.
                var instrumentServerId = instrument.ServerId;
                // Read with their instruments, as InstrumentIsIn needs them, and matched here: the
                // first by descending Date is the most recent one. First throws when there is none.
                return (await database.GetAllWithChildrenAsync<InstrumentsUpdate>(null, true)).Where(i => i.InstrumentIsIn(instrumentServerId))
                    .OrderByDescending(i => i.Date).First();

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Uses the highest LocalId among updates whose attributes carry this marquage as the most
        /// recent one; returns null when no update matches.
        /// </summary>
        public async Task<InstrumentsUpdate> FindLastInstrumentUpdateByMarquage(string marquage)
        {
            var SQL = new SqlQueryBuilder("SELECT * FROM InstrumentsUpdate iu LEFT JOIN InstrumentAttr ia ON ia.InstrumentsUpdateId = iu.LocalId");
            SQL.AddWhere(SqlExpressionCompiler.Equal("ia.Marquage"), marquage);
            SQL.AddOrderBy("iu.LocalId DESC");
            var lastInstrumentsUpdates = await ExecuteQuery<InstrumentsUpdate>(SQL.Build());
            return lastInstrumentsUpdates.FirstOrDefault();
        }

        /// <summary>
        /// Deletes each given update by its primary key.
        /// </summary>
        public async Task DeleteInstrumentsUpdate(List<InstrumentsUpdate> instrumentsUpdatesToPush)
        {
            await database.DeleteAllAsync(instrumentsUpdatesToPush);
        }

        /// <summary>
        /// Writes every column of the instrument back over the row with the same primary key.
        /// </summary>
        public async Task UpdateInstrument(Instrument instrumentToUpdate)
        {
            try
            {
                await database.UpdateAsync(instrumentToUpdate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The table name is the model type's name. For T = Instrument the statement is "Select
        /// Max(Sync_TimestampUpdate) From Instrument", which gives the newest timestamp already
        /// stored locally.
        /// </summary>
        public async Task<long> GetMaxTimestamp<T>() where T : Synchronizable
        {
            try
            {
                string tTypeName = typeof(T).Name;
                string selectQuery = "Select Max(Sync_TimestampUpdate) From " + tTypeName;
                return await database.ExecuteScalarAsync<long>(selectQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matching ignores case because both sides are lowercased in the translated SQL. When
        /// several rows match, the first one returned wins.
        /// </summary>
        public async Task<Instrument> GetInstrumentByMarquageOrAncienMarquageOrIdCrisAsync(string marquage, BarcodeTypeToSearch marquageType)
        {
            Instrument instrument;
            // Any searches Marquage and AncienMarquage but not IdCris; only the final fallback
            // branch searches all three columns.
            if (marquageType == BarcodeTypeToSearch.Any)
            {
                instrument = await database.Table<Instrument>()
                                        .Where(i => i.Marquage.ToLower() == marquage.ToLower() || i.AncienMarquage.ToLower() == marquage.ToLower())
                                        .FirstOrDefaultAsync();
            }
            else if (marquageType == BarcodeTypeToSearch.IdCris)
            {
                instrument = await database.Table<Instrument>()
                                        .Where(i => i.IdCris.ToLower() == marquage.ToLower())
                                        .FirstOrDefaultAsync();
            }
            else if (marquageType == BarcodeTypeToSearch.OldMarquage)
            {
                instrument = await database.Table<Instrument>()
                                        .Where(i => i.AncienMarquage.ToLower() == marquage.ToLower())
                                        .FirstOrDefaultAsync();
            }
            else
            {
                instrument = await database.Table<Instrument>()
                                            .Where(i => i.Marquage.ToLower() == marquage.ToLower() || i.AncienMarquage.ToLower() == marquage.ToLower() || i.IdCris.ToLower() == marquage.ToLower())
                                            .FirstOrDefaultAsync();
            }

            // No instrument means there is no user link to look up, so null is returned at once.
            if (instrument == null) return null;
            // The favorite flag is taken from the logged user's link, not from the instrument row,
            // so LoggedUser.user must be set before this call.
            var instrumentUser = await database.Table<InstrumentUser>()
                                               .Where(iu => iu.InstrumentId == instrument.Marquage && iu.UserId == LoggedUser.user.LocalId)
                                               .FirstOrDefaultAsync();

            if (instrumentUser != null)
            {
                instrument.Favorite = instrumentUser.Favorite;
            }

            return instrument;
        }


        /// <summary>
        /// Returns every instrument whose Marquage, AncienMarquage or IdCris equals the text,
        /// ignoring case; the list is empty when nothing matches.
        /// </summary>
        public async Task<List<Instrument>> GetInstrumentsByMarquageAncienMarquageIdCris(string marquage)
        {
            return await database.Table<Instrument>()
                                .Where(i => i.Marquage.ToLower() == marquage.ToLower() || i.AncienMarquage.ToLower() == marquage.ToLower() || i.IdCris.ToLower() == marquage.ToLower())
                                .ToListAsync();

        }

        /// <summary>
        /// One page of the logged user's instruments, by marquage, or by ProchaineOperationTimestamp
        /// first when ordered by verification date.
        /// </summary>
        public async Task<Collection<Instrument>> GetInstrumentsByUserAsync(int offset, int limit, User user, List<IFilteringCriteria> filteringCriterias, bool isInventoryOrderedByVerificationDate)
        {
            // The base query already limits rows to the logged user's instruments, applies the
            // criteria and excludes soft-deleted rows.
            var SQL = await _createQueryForUsersInstruments(filteringCriterias);
            if (isInventoryOrderedByVerificationDate)
                SQL.AddOrderBy("i.ProchaineOperationTimestamp");
            SQL.AddOrderBy("i.Marquage");
            // Limit and offset select one page, for example offset 40 with limit 20 returns rows
            // 41 to 60 of the ordered result.
            SQL.SetLimit(limit);
            SQL.SetOffset(offset);
            var query = SQL.Build();
            List<Instrument> instrumentsList = await database.QueryAsync<Instrument>(query.Query, query.Params);
            Collection<Instrument> instruments = new Collection<Instrument>(instrumentsList);
            IEnumerable<string> marquagesList = instruments.Select(i => i.Marquage);

            #region verif des userInstrument

            // A second query fetches this user's links only for the marquages on the current page,
            // so the IN list never grows beyond one page.
            var SQL2 = new SqlQueryBuilder("SELECT * FROM InstrumentUser");
            SQL2.AddWhere(SqlExpressionCompiler.In("InstrumentId", marquagesList.Count()), marquagesList.ToArray());
            SQL2.AddWhere(SqlExpressionCompiler.Equal("UserId"), user.LocalId);
            var instrumentUsers = await ExecuteQuery<InstrumentUser>(SQL2.Build());

            // Each instrument object is updated in place with the Favorite value from its link;
            // instruments without a link keep the value read from the Instrument row.
            return new Collection<Instrument>(instruments.Select(i =>
            {
                InstrumentUser iu = instrumentUsers.FirstOrDefault(x => x.InstrumentId == i.Marquage);
                if (iu != null)
                    i.Favorite = iu.Favorite;
                return i;
            }).ToList());

            #endregion
        }

        /// <summary>
        /// Counts rows with the same filters as GetInstrumentsByUserAsync but without paging, so
        /// the count and the pages stay consistent.
        /// </summary>
        public async Task<int> GetInstrumentsCountByUserAsync(User user, List<IFilteringCriteria> filteringCriterias, bool searchBySection)
        {
            try
            {
                var SQL = await _createQueryForUsersInstruments(filteringCriterias, true);
                var query = SQL.Build();
                return await database.ExecuteScalarAsync<int>(query.Query, query.Params);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Builds the shared base query for the instrument list, the instrument count and both
        /// eligibility queries, so they all select the same rows.
        /// </summary>
        private async Task<SqlQueryBuilder> _createQueryForUsersInstruments(List<IFilteringCriteria> filteringCriterias, bool isCount = false, string optionalLeftJoin = "")
        {
            // Get user infos from logged user login
            User user = await GetUserByLogin(LoggedUser.user.Login);
            // isCount switches the select to a count, and optionalLeftJoin is added to the FROM
            // clause so later conditions can refer to the joined table.
            SqlQueryBuilder SQL = Instrument.GetSelectForUserQuery(user.LocalId, isCount, optionalLeftJoin);

            // Criterias parsing and add to query
            foreach (var criteria in filteringCriterias)
            {
                // Each criterion adds its own conditions to the builder, in list order.
                criteria.ApplyToQuery(SQL);
            }

            // Soft-deleted instruments are always excluded, whatever criteria were supplied.
            SQL.AddWhere(SqlExpressionCompiler.Equal("i.Sync_Deleted"), 0);

            return SQL;
        }

        /// <summary>
        /// Inserts the update together with its child rows, walking the relationships recursively.
        /// </summary>
        public async Task InsertInstrumentsUpdateAsync(InstrumentsUpdate instrumentsUpdate)
        {
            await database.InsertWithChildrenAsync(instrumentsUpdate, true);
        }

        /// <summary>
        /// Upserts server instruments keyed by marquage, ignoring case. An existing row is changed
        /// only when the server timestamp is newer. Returns two numbers: rows handled (updated,
        /// skipped and inserted) and rows expected (new plus updated or skipped).
        /// </summary>
        public async Task<int[]> InsertOrUpdateInstrument(List<Instrument> instruments)
        {
            try
            {
                // Get the equivalent in db (only instrument with the same marquages exist localy) - instruments limit is 500 for request sql
                var marquagesList = instruments.Select(i => i.Marquage.ToLower()).ToList();
                // One query loads every local instrument whose marquage appears in the batch, with
                // children, so the loop below needs no further database calls.
                List<Instrument> apiInstrumentsAlreadyInDb = await database.GetAllWithChildrenAsync<Instrument>(i => marquagesList.Contains(i.Marquage.ToLower()), true);

                // Create and init list of new instruments
                List<Instrument> apiNewInstruments = new List<Instrument>();
                var nbInstrumentsSkipped = 0;

                // Foreach api instruments, if the equivalent instrument exists in db, it's updated. If not, it's a new instrument
                foreach (Instrument apiInstrument in instruments)
                {
                    // Lowercasing both sides matches the lowercased marquage list used to load the
                    // local rows.
                    var equivalentLocalInstrument = apiInstrumentsAlreadyInDb.Find(i => i.Marquage.ToLower().Equals(apiInstrument.Marquage.ToLower()));

                    if (equivalentLocalInstrument != null)
                    {
                        if (apiInstrument.Sync_TimestampUpdate > equivalentLocalInstrument.Sync_TimestampUpdate)
                        {
                            // The newer server data is merged into the local object, so the local
                            // row keeps its identity when it is saved.
                            equivalentLocalInstrument.Merge(apiInstrument);
                        }
                        else
                        {
                            // Instrument is not newer than the local -> ignore
                            apiInstrumentsAlreadyInDb.Remove(equivalentLocalInstrument);
                            // Removing the entry keeps UpdateAllAsync from writing rows that did
                            // not change, while the counter keeps them in the total.
                            nbInstrumentsSkipped++;
                        }

                    }
                    else
                    {
                        apiNewInstruments.Add(apiInstrument);
                    }
                }


                int nbInstrumentsUpdated = apiInstrumentsAlreadyInDb.Count;
                int nbNewInstruments = apiNewInstruments.Count;

                var result = await database.UpdateAllAsync(apiInstrumentsAlreadyInDb);
                // Worked example: 10 server instruments, 6 already local (4 newer, 2 not), 4 new.
                // UpdateAllAsync gets 4 rows and returns 4, so nbInstrumentsUpdated becomes 4 + 2
                // = 6.
                nbInstrumentsUpdated = result + nbInstrumentsSkipped;
                // Rows whose key already exists are ignored, not replaced, and such ignored rows
                // add nothing to result.
                result = await database.InsertOrIgnoreAllAsync(apiNewInstruments);

                // In the example both entries are 10 when all 4 inserts succeed; the first is
                // lower when inserts are ignored.
                return new[] { nbInstrumentsUpdated + result, nbNewInstruments + nbInstrumentsUpdated };
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Insert new utilisation with his connection into the database
        /// </summary>
        /// <param name="connection">The connection to insert in the database, with his utilisations</param>
        /// <returns>Nothing, throw an exception if an error occur</returns>
        public async Task InsertConnectionWithUtilizationsAsync(Connection connection)
        {
            try
            {
                // The connection row is inserted with its utilizations recursively, so the child
                // rows get the new connection's key.
                await database.InsertWithChildrenAsync(connection, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Delete all connection thats qre not the current connection in the offline database
        /// </summary>
        /// <returns></returns>
        public async Task TruncateConnectionExceptCurrent()
        {
            try
            {
                // A connection with a DeconnectionHour has ended; the open one, whose hour is
                // NULL, is kept.
                string dropQuery = "delete from Connection where DeconnectionHour IS NOT NULL";
                await database.ExecuteAsync(dropQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Update current connection to finish it
        /// </summary>
        /// <returns></returns>
        public async Task UpdateCurrentConnection(DateTime deconnectionHour)
        {
            try
            {
                // An open connection must exist; the method relies on FindCurrentConnection
                // returning a row.
                var connection = await FindCurrentConnection();
                // Setting the hour closes the connection, so FindCurrentConnection no longer
                // returns it and TruncateConnectionExceptCurrent will remove it.
                connection.DeconnectionHour = deconnectionHour;
                await database.UpdateAsync(connection);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeleteCurrentConnection()
        {
            try
            {
                // Removes the open connection (or connections) outright instead of closing them.
                string delRequest = "delete from Connection where DeconnectionHour IS NULL";
                await database.ExecuteAsync(delRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Offline requests
        public async Task DeleteCurrentUtilization()
        {
            try
            {
                // An utilization without an End is the one in progress; finished utilizations are
                // left alone.
                string delRequest = "delete from Utilization where End IS NULL";
                await database.ExecuteAsync(delRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task<Connection> FindCurrentConnection()
        {
            try
            {
                // Returns the first connection still open, or null when every connection has
                // ended.
                return await database.Table<Connection>().Where(c => c.DeconnectionHour == null)
                                         .FirstOrDefaultAsync();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Connection>> FindAllEndedConnectionsWithUtilizations()
        {
            try
            {
                // Ended connections are loaded with their children recursively, so each one
                // carries its utilizations.
                return await database.GetAllWithChildrenAsync<Connection>(c => c.DeconnectionHour != null, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Upserts server intervention updates keyed by ServerId, using the same timestamp rule as
        /// InsertOrUpdateInstrument. Returns the rows updated plus the size of the new list.
        /// </summary>
        public async Task<int> InsertOrUpdateInstrumentsUpdate(Collection<InstrumentsUpdate> instrumentsUpdates)
        {
            // Get instruments updates already in db
            var serverIds = new List<int>();
            foreach (InstrumentsUpdate i in instrumentsUpdates)
            {
                serverIds.Add(i.ServerId);
            }

            // One query loads all local rows whose ServerId is in the batch, so the loop matches
            // in memory.
            var apiInstrumentsUpdatesAlreadyInDb = await database.GetAllWithChildrenAsync<InstrumentsUpdate>(i => serverIds.Contains(i.ServerId), true);

            // Create and init list of new instruments
            List<InstrumentsUpdate> apiNewInstrumentsUpdates = new List<InstrumentsUpdate>();

            // Foreach api instruments, if the equivalent instrument exists in db, it's updated. If not, it's a new instrument
            foreach (InstrumentsUpdate instrumentsUpdate in instrumentsUpdates)
            {
                var equivalentInstrumentsUpdateInDb = apiInstrumentsUpdatesAlreadyInDb.Find(i => i.ServerId == instrumentsUpdate.ServerId);
                if (equivalentInstrumentsUpdateInDb != null)
                {
                    if (instrumentsUpdate.Sync_TimestampUpdate > equivalentInstrumentsUpdateInDb.Sync_TimestampUpdate)
                    {
                        // A strictly newer server timestamp wins; equal timestamps count as not
                        // newer.
                        equivalentInstrumentsUpdateInDb.Merge(instrumentsUpdate);
                    }
                    else
                    {
                        // Instrument is not newer than the local -> ignore
                        apiInstrumentsUpdatesAlreadyInDb.Remove(equivalentInstrumentsUpdateInDb);
                    }
                }
                else
                {
                    apiNewInstrumentsUpdates.Add(instrumentsUpdate);
                }
            }

            // Get total number of updates for return
            int nbUpdatesUpdated = await database.UpdateAllAsync(apiInstrumentsUpdatesAlreadyInDb);
            // New rows whose key already exists are ignored, yet the return value below still
            // counts every entry of the new list.
            await database.InsertOrIgnoreAllAsync(apiNewInstrumentsUpdates);

            // For example, 3 merged updates and 2 new ones return 5.
            return nbUpdatesUpdated + apiNewInstrumentsUpdates.Count;
        }

        public async Task<Utilization> FindCurrentUtilization()
        {
            try
            {
                // Returns the first utilization with no End, or null when none is in progress.
                return await database.Table<Utilization>().Where(c => c.End == null)
                                        .FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateCurrentUtilization(DateTime end)
        {
            try
            {
                // An utilization in progress must exist; its End is set and the row is written
                // back by primary key.
                var utilization = await FindCurrentUtilization();
                utilization.End = end;
                await database.UpdateAsync(utilization);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task InsertUtilization(Utilization utilization)
        {
            try
            {
                // Inserts a single utilization row.
                await database.InsertAsync(utilization);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<List<User>> FindAllUsers()
        {
            try
            {
                // Returns every stored user, without child rows.
                return await database.Table<User>().ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delete user from database with login 
        /// </summary>
        /// <returns></returns>
        public async Task DeleteUserByLogin(string login)
        {
            try
            {
                // The lookup ignores case, so a login typed in a different case still finds the
                // stored user.
                User user = await database.Table<User>().Where(u => u.Login.ToUpper() == login.ToUpper())
                .FirstOrDefaultAsync();
                if (user != null)
                {
                    // The delete uses the login exactly as stored, taken from the row just found.
                    // For example, "AB12" typed by the user deletes the row stored as "ab12".
                    string delRequest = "delete from User where Login = ?";
                    await database.ExecuteAsync(delRequest, user.Login);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves or replaces the user with children, then replaces that user's roles.
        /// loggedUser.Roles must not be null.
        /// </summary>
        public async Task InsertUserAsync(User loggedUser)
        {
            User userInDb = await GetUserByLogin(loggedUser.Login);
            if (userInDb != null)
            { // replace actual user
                // Reusing the stored LocalId makes the insert-or-replace overwrite the existing
                // row instead of adding a second user with the same login.
                loggedUser.LocalId = userInDb.LocalId;
            }
            await database.InsertOrReplaceWithChildrenAsync(loggedUser);

            // The user is read back so that a newly inserted row supplies its assigned LocalId for
            // the roles.
            User user = await GetUserByLogin(loggedUser.Login);
            List<Role> roles = new List<Role>();
            foreach (var role in loggedUser.Roles)
            {
                role.UserId = user.LocalId;
                roles.Add(role);
            }

            // The old roles are deleted before the new ones are inserted, so repeated logins do
            // not pile up duplicate roles.
            var removeRolesSql = new SqlQueryBuilder("DELETE FROM Role");
            removeRolesSql.AddWhere(SqlExpressionCompiler.Equal("UserId"), user.LocalId);
            await ExecuteQuery(removeRolesSql.Build());
            await database.InsertAllAsync(roles);
        }

        /// <summary>
        /// Login comparison ignores case; returns null when no user matches.
        /// </summary>
        public async Task<User> GetUserByLogin(string login)
        {
            return await database.Table<User>().Where(u => u.Login.ToUpper() == login.ToUpper())
                           .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The access check is delegated to the user model and runs synchronously inside the task.
        /// </summary>
        public async Task<int> CanUserAccessInstrument(Instrument instrument, User user)
        {

            try
            {

                return user.getInstrumentAccess(instrument);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public async Task InsertScanAsync(Scan scan)
        {
            try
            {
                // Inserts one scan row.
                await database.InsertAsync(scan);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task TruncateScans()
        {
            try
            {
                // Empties the Scan table but keeps its schema.
                string dropQuery = "delete from Scan";
                await database.ExecuteAsync(dropQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Scan>> FindAllLocalScans()
        {
            try
            {
                // Returns every scan of every user, without child rows.
                return await database.Table<Scan>().ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task InsertInterventionsAsync(List<Intervention> interventions)
        {
            try
            {
                // Interventions whose key already exists are skipped, and the stored copy is left
                // as it is.
                await database.InsertOrIgnoreAllAsync(interventions);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task TruncateInterventions()
        {
            try
            {
                // Empties the Intervention table but keeps its schema.
                string dropQuery = "delete from Intervention";
                await database.ExecuteAsync(dropQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Intervention>> FindAllLocalInterventions()
        {
            try
            {
                // Returns all stored interventions, without child rows.
                return await database.Table<Intervention>().ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task DeleteInterventions(List<Intervention> interventions)
        {
            try
            {
                // Each intervention is deleted by its primary key in a separate call.
                foreach (var intervention in interventions)
                {
                    await database.DeleteAsync(intervention);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task InsertInterventionRequestAsync(InterventionRequestModel interventionRequestModel)
        {
            try
            {
                // The request is inserted with its children recursively, which writes the
                // dispatch, supplier and instrument rows linked to it.
                await database.InsertWithChildrenAsync(interventionRequestModel, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task TruncateInterventionRequests()
        {
            try
            {
                // Only the InterventionRequestModel table is emptied; its child tables are not
                // part of this statement.
                string dropQuery = "delete from InterventionRequestModel";
                await database.ExecuteAsync(dropQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<InterventionRequestModel>> FindAllLocalInterventionRequests()
        {
            try
            {
                // Loads every stored request with its children recursively.
                return await database.GetAllWithChildrenAsync<InterventionRequestModel>(null, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task InsertInstrumentsInventoryAsync(List<InstrumentsInventory> instrumentsInventory)
        {
            try
            {
                // Inserts all given inventory rows.
                await database.InsertAllAsync(instrumentsInventory);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task TruncateInventory()
        {
            try
            {
                // Empties the InstrumentsInventory table but keeps its schema.
                string dropQuery = "delete from InstrumentsInventory";
                await database.ExecuteAsync(dropQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<InstrumentsInventory>> FindAllInstrumentsFromInventory(bool isClassic)
        {
            try
            {
                List<InstrumentsInventory> listLocalInventory = await database.GetAllWithChildrenAsync<InstrumentsInventory>(null, true);
                List<InstrumentsInventory> classicLocalInventory = new List<InstrumentsInventory>();
                foreach (InstrumentsInventory instrumentInventory in listLocalInventory)
                {

                }
                return classicLocalInventory;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task DeleteInstrumentFromInventory(Instrument instrument, bool isClassic)
        {
            try
            {
                InstrumentsInventory inventory = await FindInstrumentInInventory(instrument, isClassic);
                // The entry is deleted through its Marquage, used as the primary key value.
                await database.DeleteAsync<InstrumentsInventory>(inventory.Marquage);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<InstrumentsInventory> FindInstrumentInInventory(Instrument instr, bool isClassic)
        {
            try
            {
                // normal sql query won't work, list is local
                List<InstrumentsInventory> localInstrumentsInventory = await FindAllInstrumentsFromInventory(isClassic);
                foreach (InstrumentsInventory localInsInv in localInstrumentsInventory)
                {

                }
                return new InstrumentsInventory();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateInstrumentFromInventory(Instrument instrument, bool isClassic, bool isSelected)
        {
            try
            {
                InstrumentsInventory inventory = await FindInstrumentInInventory(instrument, isClassic);
                if (inventory != null)
                {
                    // Writes the found inventory entry back over the row with the same primary
                    // key.
                    await database.UpdateAsync(inventory);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Scan Methods

        public async Task<Collection<Scan>> GetScans(int offset, int limit, DateTime date, bool notInPerimeter, string userLogin)
        {
            // The query always filters by the given login, so scans of other users never appear.
            var SQL = new SqlQueryBuilder("SELECT * FROM Scan");
            SQL.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            // DateTime.MinValue means no date filter. Otherwise SQLite's date() cuts the stored
            // value to its day and compares it with the yyyy-MM-dd text.
            if (DateTime.MinValue != date)
                SQL.AddWhere(SqlExpressionCompiler.Equal("date(Date)"), date.ToString("yyyy-MM-dd"));
            // When notInPerimeter is true only scans with IsInPerimeter false are kept; when it is
            // false no perimeter filter is added.
            if (notInPerimeter)
                SQL.AddWhere(SqlExpressionCompiler.Equal("IsInPerimeter"), !notInPerimeter);
            SQL.AddOrderBy("Date DESC");
            // Passing -1 for offset or limit turns paging off and returns every matching scan.
            if (-1 != offset && -1 != limit)
            {
                SQL.SetLimit(limit);
                SQL.SetOffset(offset);
            }
            var query = SQL.Build();
            var scansList = await ExecuteQuery<Scan>(query);

            // Next, get Instrument associated to the scans
            var marquagesList = scansList.Select(i => i.Marquage);
            var SQL2 = new SqlQueryBuilder("SELECT * FROM Instrument");
            SQL2.AddWhere(SqlExpressionCompiler.In("Marquage", marquagesList.Count()), marquagesList.ToArray());
            var instruments = await ExecuteQuery<Instrument>(SQL2.Build());

            // Each scan gets its instrument attached when one was found; a scan whose marquage has
            // no local instrument is returned with Instrument unchanged.
            return new Collection<Scan>(scansList.Select(s =>
            {
                Instrument instr = instruments.FirstOrDefault(i => i.Marquage == s.Marquage);
                if (instr == null)
                    return s;
                s.Instrument = instr;
                return s;
            }).ToList());
        }
        #endregion

        #region Utils methods
        /// <summary>
        /// Builds one link row per marquage for this user and inserts them in a single call.
        /// </summary>
        public async Task AssociateInstrumentsToUser(int userId, List<string> listOfMarquages)
        {
            List<InstrumentUser> instrumentsUser = new List<InstrumentUser>();
            foreach (var marquage in listOfMarquages)
            {
                instrumentsUser.Add(new InstrumentUser()
                {
                    InstrumentId = marquage,
                    UserId = userId
                });
            }
            await database.InsertAllAsync(instrumentsUser);
        }

        public async Task RemoveAssociationInstrumentToUser(int userId, List<string> needRemoveLinkInstrument)
        {
            // Cut needRemoveLinkInstrument in multiple list to be evaluated with the CONTAINS request
            int limit = 800;
            // For example, 2000 marquages run three deletes covering 0–799, 800–1599 and
            // 1600–1999.
            for (int i = 0; i < needRemoveLinkInstrument.Count; i += limit)
            {
                var marquagesChunk = needRemoveLinkInstrument.Skip(i).Take(limit).ToList();

                var SQL = new SqlQueryBuilder("DELETE FROM InstrumentUser");
                SQL.AddWhere(SqlExpressionCompiler.Equal("UserId"), userId);
                SQL.AddWhere(SqlExpressionCompiler.In("InstrumentId", marquagesChunk.Count()), marquagesChunk.ToArray());
                await ExecuteQuery(SQL.Build());
            }
        }

        public async Task CleanupInstrumentuserAssociation(int userId)
        { // associate force instruments on user, clean instruments that havn't link instrumentuser to shutdown local instrument database
            await database.ExecuteScalarAsync<int>("SELECT count(Marquage) from Instrument where Marquage NOT IN(SELECT ui.InstrumentId FROM InstrumentUser ui)");
            // Deletes instruments that no user links to. A NULL InstrumentId in InstrumentUser
            // makes NOT IN match nothing, and then no instrument is deleted.
            await database.ExecuteAsync("DELETE FROM Instrument WHERE Marquage NOT IN(SELECT ui.InstrumentId FROM InstrumentUser ui)");
            // Removes links whose instrument row no longer exists; the LEFT JOIN with i.Marquage
            // IS NULL finds them.
            await database.ExecuteAsync("DELETE FROM InstrumentUser WHERE InstrumentId IN (SELECT ui.InstrumentId FROM InstrumentUser ui LEFT JOIN Instrument i ON ui.InstrumentId = i.Marquage WHERE i.Marquage IS NULL);");
        }

        /// <summary>
        /// The login match ignores case. The two failures raise UserNotFoundException with
        /// different messages, one for an unknown login and one for a wrong password.
        /// </summary>
        public async Task<User> GetUserByLoginAndPasswordAsync(string login, string password)
        {
            User userInDb = await database.Table<User>()
                                          .Where(u => u.Login.ToLower().Equals(login.ToLower()))
                                          .FirstOrDefaultAsync();

            if (userInDb == null)
            {
                throw new UserNotFoundException("username not found", AppResources.LOGIN_FAILURE_USER_NOT_FOUND_OFFLINE);
            }

            // The stored PwdHash is compared with the given value exactly as passed in.
            if (!userInDb.PwdHash.Equals(password))
            {
                throw new UserNotFoundException("wrong password", AppResources.LOGIN_FAILURE_WRONG_CREDENTIALS);
            }

            // The user is loaded again by LocalId with children recursively, so the returned user
            // carries its related rows such as roles.
            userInDb = await database.GetWithChildrenAsync<User>(userInDb.LocalId, true);
            return userInDb;
        }

        public async Task InsertPreferencesInterventionRequestAsync(PreferencesInterventionRequest preferencesInterventionRequest)
        {
            try
            {
                // Inserts one saved preference row.
                await database.InsertAsync(preferencesInterventionRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<PreferencesInterventionRequest>> FindAllPreferencesInterventionRequestsByUserAndTypeAsync(User user, MITEVEX.Models.InterventionRequest.Type type)
        {
            try
            {
                // Matches the user by exact login and the type by its Id.
                return await database.Table<PreferencesInterventionRequest>()
                    .Where(pir => pir.UserLogin == user.Login && pir.InterventionTypeID == type.Id)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<PreferencesInterventionRequest>> FindAllPreferencesInterventionRequestsByUserAndNameAndTypeAsync(User user, string name, int typeId)
        {
            try
            {
                // Adds an exact, case-sensitive match on SaveName to the user and type filter.
                return await database.Table<PreferencesInterventionRequest>()
                                        .Where(pir => pir.UserLogin == user.Login && pir.SaveName.Equals(name) && pir.InterventionTypeID == typeId)
                                        .ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletePreferencesInterventionRequestAsync(PreferencesInterventionRequest pref)
        {
            try
            {
                // Deletes by login and save name only, so every preference with this name for the
                // user is removed, whatever its intervention type.
                string delRequest = "DELETE FROM PreferencesInterventionRequest WHERE UserLogin = ? AND SaveName = ?";
                await database.ExecuteAsync(delRequest, pref.UserLogin, pref.SaveName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdatePreferencesInterventionRequestAsync(PreferencesInterventionRequest preferencesInterventionRequest)
        {
            try
            {
                // Writes the preference back over the row with the same primary key.
                await database.UpdateAsync(preferencesInterventionRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateInventory(InstrumentsInventory inventory)
        {
            // Writes the inventory entry back over the row with the same primary key.
            await database.UpdateAsync(inventory);
        }

        /// <summary>
        /// Runs a built query; the values in Params are bound in the order of the placeholders in
        /// the query text.
        /// </summary>
        public async Task<List<T>> ExecuteQuery<T>(SqlQuery query) where T : class
        {
            return await database.QueryAsync<T>(query.Query, query.Params);
        }

        public async Task ExecuteQuery(SqlQuery query)
        {
            // Runs a built statement that returns no rows, such as an UPDATE or DELETE.
            await database.ExecuteAsync(query.Query, query.Params);
        }

        public async Task<int> ExecuteQueryCount(SqlQuery query)
        {
            // Runs a built query and returns the first column of its first row as an int, as in a
            // COUNT query.
            return await database.ExecuteScalarAsync<int>(query.Query, query.Params);
        }

        public async Task InsertOrReplaceModels<T>(List<T> models) where T : class
        {
            // Each model replaces any row with the same primary key, or is inserted when no such
            // row exists.
            await database.InsertOrReplaceAllAsync(models);
        }

        /// <summary>
        /// Drops the table of model T by delegating to DatabaseMigrationHelper.
        /// </summary>
        public async Task DropTable<T>() where T : class
        {
            await DatabaseMigrationHelper.DropTable<T>(database);
        }

        #region Intervention requests queries

        /// <summary>
        /// Return all eligible instruments corresponding to search criterias and connected user
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="filteringCriterias"></param>
        /// <returns></returns>
        public async Task<List<Instrument>> GetEligibleInstrumentsForInterventionRequests(int offset, int limit, List<IFilteringCriteria> filteringCriterias)
        {
            // Complicated query to avoid sql injection
            string optionalLeftJoin = "LEFT JOIN IneligibleMarquage im ON i.Marquage = im.Marquage";

            // The base query is joined to IneligibleMarquage so that instruments listed as
            // ineligible can be excluded below.
            var SQL = await _createQueryForUsersInstruments(filteringCriterias, false, optionalLeftJoin);
            SQL.SetLimit(limit);
            SQL.SetOffset(offset);
            // Keeping only rows where the joined marquage is NULL leaves the instruments that have
            // no ineligibility entry.
            SQL.AddWhere(SqlExpressionCompiler.IsNull("im.Marquage"));
            var query = SQL.Build();

            return await database.QueryAsync<Instrument>(query.Query, query.Params);
        }

        /// <summary>
        /// Count all eligible instruments corresponding to search criterias and connected user
        /// </summary>
        /// <param name="filteringCriterias"></param>
        /// <returns></returns>
        public async Task<int> GetElligibleInstrumentsCount(List<IFilteringCriteria> filteringCriterias)
        {
            string optionalLeftJoin = "LEFT JOIN IneligibleMarquage im ON i.Marquage = im.Marquage";

            // Uses the same join and NULL test as the list query, so the count matches the rows
            // the pages can return.
            var SQL = await _createQueryForUsersInstruments(filteringCriterias, true, optionalLeftJoin);
            SQL.AddWhere(SqlExpressionCompiler.IsNull("im.Marquage"));
            var query = SQL.Build();

            return await ExecuteQueryCount(query);
        }
        #endregion
        #region instrumentNotification Methods

        /// <summary>
        /// Get all instruments notifications corresponding to user login
        /// </summary>
        /// <param name="login">user login</param>
        /// <returns>list of similars instruments notifications</returns>
        public async Task<List<InstrumentNotifications>> GetAllInstrumentsNotifications(string login)
        {
            // recursive set to false loads only the first level of child relationships.
            return await database.GetAllWithChildrenAsync<InstrumentNotifications>(inn => inn.UserLogin == login,
                                                                                    recursive: false);
        }

        /// <summary>
        /// Get count of instruments notifications from a user
        /// </summary>
        /// <param name="login">user login</param>
        /// <returns>count of instruments notifications from a user</returns>
        public async Task<int> GetCountInstrumentsNotifications(string login)
        {
            // Counts every notification row for the login, soft-deleted ones included.
            var SQL = new SqlQueryBuilder("SELECT COUNT(*) FROM InstrumentNotifications");
            SQL.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), login);
            var query = SQL.Build();
            return await ExecuteQueryCount(query);
        }

        /// <summary>
        /// Remove InstrumentsNotification using an id
        /// </summary>
        /// <param name="login">User login</param>
        /// <param name="instrumentNotificationId">Instrument notification id</param>
        /// <param name="hardDelete">define if it's a soft or hard delete</param>
        /// <returns></returns>
        public async Task DeleteInstrumentsNotification(string login, int instrumentNotificationId, bool hardDelete)
        {
            // The row is chosen by Id alone. A hard delete removes it; a soft delete keeps it with
            // IsDeleted set to 1, so GetDeletedNotifications still finds it.
            SqlQueryBuilder SQL;
            if (hardDelete)
            {
                SQL = new SqlQueryBuilder("DELETE FROM InstrumentNotifications");
                SQL.AddWhere(SqlExpressionCompiler.Equal("Id"), instrumentNotificationId);
            }
            else
            {
                SQL = new SqlQueryBuilder("UPDATE InstrumentNotifications SET IsDeleted = 1");
                SQL.AddWhere(SqlExpressionCompiler.Equal("Id"), instrumentNotificationId);
            }

            await ExecuteQuery(SQL.Build());
        }

        /// <summary>
        /// Remove every InstrumentsNotification
        /// </summary>
        /// <param name="login">User login</param>
        /// <param name="hardDelete">hard delete if true, soft delete if false</param>
        /// <returns></returns>
        public async Task DeleteAllInstrumentsNotifications(string login, bool hardDelete)
        {
            // Applies to all of the login's notifications: a hard delete removes the rows, and a
            // soft delete sets IsDeleted to 1 on each one.
            SqlQueryBuilder SQL;
            if (hardDelete)
            {
                SQL = new SqlQueryBuilder("DELETE FROM InstrumentNotifications");
                SQL.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), login);
            }
            else
            {
                SQL = new SqlQueryBuilder("UPDATE InstrumentNotifications SET IsDeleted = 1");
                SQL.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), login);
            }

            await ExecuteQuery(SQL.Build());
        }

        public async Task DeleteNotifications(List<InstrumentNotifications> notificationsToDelete)
        {
            // Deletes each given notification by its primary key.
            await database.DeleteAllAsync(notificationsToDelete);
        }

        public async Task InsertNotifications(List<InstrumentNotifications> notificationsToInsert)
        {
            // Inserts the notifications with their children recursively.
            await database.InsertAllWithChildrenAsync(notificationsToInsert, true);
        }

        public async Task<List<InstrumentNotifications>> GetDeletedNotifications(string userLogin)
        {
            var SQL = new SqlQueryBuilder("SELECT * FROM InstrumentNotifications");
            // SQLite compares column names without regard to case, so "userLogin" matches the
            // UserLogin column.
            SQL.AddWhere(SqlExpressionCompiler.Equal("userLogin"), userLogin);
            // The bound true is stored by SQLite as 1, matching the value that soft deletes write.
            SQL.AddWhere(SqlExpressionCompiler.Equal("IsDeleted"), true);

            return await ExecuteQuery<InstrumentNotifications>(SQL.Build());
        }

        #endregion

        #region Autocomplete queries

        /// <summary>
        /// Request return the not null distincts value for a field in instrument
        /// </summary>
        /// <param name="field">field key</param>
        /// <param name="searchedText">text searched in the field values</param>
        /// <param name="limit">Count of result limit</param>
        /// <returns></returns>
        public async Task<List<Instrument>> GetAllDistinctValuesForFieldForInstrument(string field, string searchedText = "", int limit = 10)
        {
            // The field name is written into the statement text, not bound as a parameter, so it
            // must name a column of Instrument. Only that column is filled in the returned
            // objects.
            var SQL = new SqlQueryBuilder("SELECT distinct(" + field + ") FROM Instrument");
            if (!String.IsNullOrEmpty(searchedText))
                SQL.AddWhere(SqlExpressionCompiler.Contains(SqlExpressionCompiler.ToLower(field)), searchedText.ToLower());
            SQL.AddWhere(SqlExpressionCompiler.IsNotNull(field));
            // A limit of -1 returns every distinct value; the default returns at most 10.
            if (limit != -1)
                SQL.SetLimit(limit);
            return await ExecuteQuery<Instrument>(SQL.Build());
        }
        #endregion

        /// <summary>
        /// Get scans not analyzed related to current user
        /// </summary>
        /// <param name="userLogin">Logged user login</param>
        /// <returns></returns>
        public async Task<List<Scan>> GetNotAnalyzedScans(string userLogin)
        {
            try
            {
                // Keeps only this user's scans whose Analysis is still NONE.
                return await database.Table<Scan>()
                                           .Where(s => s.UserLogin.Equals(userLogin))
                                           .Where(s => s.Analysis.Equals(Scan.ScanAnalysis.NONE))
                                           .ToListAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delete old scan with current user
        /// </summary>
        /// <param name="maxDays"></param>
        /// <param name="userLogin"></param>
        /// <returns></returns>
        public async Task DeleteOldScans(int maxDays, string userLogin)
        {
            // Date holds the date as text (storeDateTimeAsTicks is off), so the cutoff is a date too.
            // With maxDays 30, every scan of this user older than 30 days from now is removed.
            DateTime oldestDate = DateTime.Now.AddDays(-1 * maxDays);
            var SQL = new SqlQueryBuilder("DELETE FROM Scan");
            // The comparison is strict, and the cutoff carries the current time of day.
            SQL.AddWhere(SqlExpressionCompiler.LowerThan("Date"), oldestDate);
            SQL.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            var query = SQL.Build();

            await ExecuteQuery(query);
        }


        /// <summary>
        /// The list must hold Id values. Each one is boxed and bound to a placeholder of the IN
        /// clause.
        /// </summary>
        public async Task DeleteScans<T>(List<T> scansToDelete)
        {
            var SQL = new SqlQueryBuilder("DELETE FROM Scan");
            SQL.AddWhere(SqlExpressionCompiler.In("Id", scansToDelete.Count()), scansToDelete.Cast<object>().ToArray());
            var query = SQL.Build();

            await ExecuteQuery(query);
        }


        public async Task InsertModel<T>(List<T> modelList)
        {
            // Inserts every model in the list; the table is chosen from the element type.
            await database.InsertAllAsync(modelList);
        }
        #endregion


    }
}
