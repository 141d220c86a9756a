/*
 * Declares the app's SQLite data store. It covers table creation and migration, instruments and
 * their pending updates, users and favorites, connections and utilizations, scans, interventions,
 * intervention requests, inventory, notifications and request preferences. Every method returns a
 * Task, so callers must await it before relying on a write or reading a result. Several entities
 * have paired insert and truncate or delete methods. The generic members are bounded: timestamp
 * and push queries accept only Synchronizable types, while raw query, drop and insert-or-replace
 * need reference types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using MITEVEX.ViewModels.Filtering;
using SQLite.Net.Async;

namespace MITEVEX.Helpers.Interfaces
{
    public interface IDatabase
    {
        Task CreateTablesAsync();

        Task StartMigration();

        Task<InstrumentsUpdate> GetLastUpdate(Instrument instrument);

		/// <summary>
		/// Accepts a non-generic IEnumerable, so the compiler does not check the element types
		/// passed in.
		/// </summary>
		Task<int> UpdateAllAsync(IEnumerable items);

        Task<List<Instrument>> GetAllFavorites(int userId);

		Task SetFavoritesForUser(User user, List<string> marquages);

        Task<int[]> InsertOrUpdateInstrument(List<Instrument> instruments);

		Task<int> InsertOrUpdateInstrumentsUpdate(Collection<InstrumentsUpdate> instrumentsUpdate);

        /// <summary>
        /// Looks up a single instrument. GetInstrumentsByMarquageAncienMarquageIdCris below takes
        /// no barcode type and returns a list instead.
        /// </summary>
        Task<Instrument> GetInstrumentByMarquageOrAncienMarquageOrIdCrisAsync(string marquage, ScanService.BarcodeTypeToSearch marquageType);

		Task<int> ExecuteQueryCount(SqlQuery query);

		Task UpdateInventory (InstrumentsInventory inventory);

		Task<List<Instrument>> GetInstrumentsByMarquageAncienMarquageIdCris(string marquage);

        Task<Collection<Instrument>> GetInstrumentsByUserAsync(int offset, int limit, User user, List<IFilteringCriteria> filteringCriterias, bool isInventoryOrderedByVerificationDate);

        /// <summary>
        /// T must be a reference type. The non-generic overload below runs a query and returns no
        /// result.
        /// </summary>
        Task<List<T>> ExecuteQuery<T>(SqlQuery query) where T : class;

        Task ExecuteQuery(SqlQuery query);

        Task DropTable<T>() where T : class;

        /// <summary>
        /// Takes the same user and criteria as GetInstrumentsByUserAsync, but a searchBySection
        /// flag instead of the verification-date ordering flag, so a page and its count are not
        /// steered by the same switch.
        /// </summary>
        Task<int> GetInstrumentsCountByUserAsync(User user, List<IFilteringCriteria> filteringCriterias, bool searchBySection);

        Task InsertInterventionsAsync(List<Intervention> interventions); 
        Task<User> GetUserByLoginAndPasswordAsync(string login, string password);

        Task DeleteUserByLogin(string login);

        Task<List<User>> FindAllUsers();

        Task InsertUserAsync(User loggedUser);

        /// <summary>
        /// Returns an int rather than a bool, so more than two access outcomes can be reported.
        /// </summary>
        Task<int> CanUserAccessInstrument(Instrument instrument, User user);

        /// <summary>
        /// Limited to Synchronizable types, as is GetItemsToPush; the result is a long.
        /// </summary>
        Task<long> GetMaxTimestamp<T>() where T : Synchronizable;

        Task InsertConnectionWithUtilizationsAsync(Connection connection);

        Task<List<Instrument>> GetAllInstruments();

        Task TruncateConnectionExceptCurrent();

        Task<List<Intervention>> FindAllLocalInterventions();

        Task UpdateCurrentConnection(DateTime deconnectionHour);

        Task TruncateInterventions();

        Task DeleteInterventions(List<Intervention> interventions);

        Task DeleteCurrentConnection();

        Task DeleteCurrentUtilization();

        Task<Connection> FindCurrentConnection();

        Task AssociateInstrumentsToUser(int userId, List<string> listOfMarquages);

        Task CleanupInstrumentuserAssociation(int userId);

        Task RemoveAssociationInstrumentToUser(int localId, List<string> needRemoveLinkInstrument);

        Task<List<Connection>> FindAllEndedConnectionsWithUtilizations();

        Task InsertInstrumentsUpdateAsync(InstrumentsUpdate instrumentsUpdate);

        Task<List<T>> GetItemsToPush<T>() where T : Synchronizable;

		Task UpdateCurrentUtilization(DateTime now);

        Task<int> GetElligibleInstrumentsCount(List<IFilteringCriteria> filteringCriterias);

        Task InsertUtilization(Utilization utilization);

        Task<Utilization> FindCurrentUtilization();

        Task InsertScanAsync(Scan scan);

        Task TruncateScans();

        Task<List<Scan>> FindAllLocalScans();

        Task InsertInterventionRequestAsync(InterventionRequestModel interventionRequestModel);

        Task<List<InterventionRequestModel>> FindAllLocalInterventionRequests();

        Task TruncateInterventionRequests();

        Task InsertInstrumentsInventoryAsync(List<InstrumentsInventory> instrumentsInventory);

        Task TruncateInventory();

		/// <summary>
		/// Each of these inventory calls takes an isClassic flag, while
		/// InsertInstrumentsInventoryAsync and TruncateInventory above take none.
		/// </summary>
		Task<List<InstrumentsInventory>> FindAllInstrumentsFromInventory(bool isClassic);

		Task DeleteInstrumentFromInventory(Instrument instrument, bool isClassic);

		Task<InstrumentsInventory> FindInstrumentInInventory (Instrument instr, bool isClassic);

		Task UpdateInstrumentFromInventory (Instrument instrument, bool isClassic, bool isSelected);

		/// <summary>
		/// Pages results by offset and limit, narrowed by date, a perimeter flag and the user
		/// login.
		/// </summary>
		Task<Collection<Scan>> GetScans(int offset, int limit, DateTime date, bool notInPerimeter, string userLogin);

        Task UpdateInstrument(Instrument instrumentToUpdate);

		Task<List<string>> GetUserMarquages(int userId);

		Task<InstrumentUser> GetUserInstrumentByMarquage(int userId, string marquage);

        Task<User> GetUserByLogin(string login);

		/// <summary>
		/// Preferences are looked up here by user, name and numeric type id, but by a Type object
		/// in the next lookup.
		/// </summary>
		Task<List<PreferencesInterventionRequest>> FindAllPreferencesInterventionRequestsByUserAndNameAndTypeAsync (
				User user, string name, int typeId);

		Task InsertPreferencesInterventionRequestAsync (PreferencesInterventionRequest preferencesInterventionRequest);

		Task<List<PreferencesInterventionRequest>> FindAllPreferencesInterventionRequestsByUserAndTypeAsync (
				User user, Models.InterventionRequest.Type type);

		Task DeletePreferencesInterventionRequestAsync (PreferencesInterventionRequest pref);

		Task UpdatePreferencesInterventionRequestAsync (PreferencesInterventionRequest preferencesInterventionRequest);

		Task InsertOrReplaceModels<T>(List<T> models) where T : class;

		Task<List<Instrument>> GetEligibleInstrumentsForInterventionRequests (int offset, int limit,
		                                                                                          List<IFilteringCriteria> filteringCriterias);

		Task<List<InstrumentNotifications>> GetAllInstrumentsNotifications (string login);

		Task<List<Scan>> GetNotAnalyzedScans (string userLogin);

		Task<int> GetCountInstrumentsNotifications (string login);

		/// <summary>
		/// hardDelete also appears on DeleteAllInstrumentsNotifications. Both methods key
		/// notifications by a login string, not a user id.
		/// </summary>
		Task DeleteInstrumentsNotification (string login, int instrumentNotificationId, bool hardDelete);

		Task<InstrumentsUpdate> FindLastInstrumentUpdateByMarquage(string marquage);

		Task DeleteOldScans(int maxDays, string userLogin);

		/// <summary>
		/// InsertModel and DeleteScans are generic with no constraint on T, unlike
		/// InsertOrReplaceModels, which requires a reference type.
		/// </summary>
		Task InsertModel<T>(List<T> modelList);

		Task DeleteScans<T>(List<T> scansToDelete);

		Task DeleteAllInstrumentsNotifications (string login, bool hardDelete);

		Task DeleteNotifications(List<InstrumentNotifications> notificationsToDelete);

		Task InsertNotifications(List<InstrumentNotifications> notificationsToInsert);

		Task<List<InstrumentNotifications>> GetDeletedNotifications(string userLogin);

		Task DeleteInstrumentsUpdate(List<InstrumentsUpdate> instrumentsUpdatesToPush);
		/// <summary>
		/// The defaults for searchedText and limit (10) are compiled into each call site, so
		/// changing them only affects callers that are rebuilt.
		/// </summary>
		Task<List<Instrument>> GetAllDistinctValuesForFieldForInstrument(string field, string searchedText = "", int limit = 10);
	}
}
