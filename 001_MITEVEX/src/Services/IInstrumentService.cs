/*
 * Declares the instrument data contract: local updates, filtered and windowed instrument queries
 * with matching counts, lookups by marking or barcode, perimeter and eligibility checks,
 * favorites, notifications and update records. Lists of IFilteringCriteria go into both the query
 * and the count methods, so a page and its total can be computed under the same criteria. Every
 * member is asynchronous except IsInstrumentEligibleForInterventionRequest, which takes the
 * instrument and a list of ineligible strings directly from the caller.
 */
using MITEVEX.Models;
using MITEVEX.ViewModels.Filtering;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IInstrumentService
    {
        Task UpdateLocalInstrument(Instrument instrumentToUpdate);
        Task UpdateLocalInstrumentUser(InstrumentUser instrumentUserToUpdate);
        /// <summary>
        /// Takes offset and limit plus the same filter list that GetInstrumentsCountAsync takes, so
        /// pass identical criteria to both when pairing a window of results with its total.
        /// </summary>
        Task<Collection<Instrument>> GetInstrumentsAsync(int offset, int limit, User user, List<IFilteringCriteria> filteringCriterias, bool isMyInstrumentsOrderedByVerificationDate);
        /// <summary>
        /// The optional searchBySection defaults to false and has no counterpart on
        /// GetInstrumentsAsync, which matters when the two are paired.
        /// </summary>
        Task<int> GetInstrumentsCountAsync(User user, List<IFilteringCriteria> filteringCriterias, bool searchBySection = false);
        /// <summary>
        /// The answer is an int rather than a bool, so callers compare it against specific values
        /// instead of testing truth.
        /// </summary>
        Task<int> CanUserAccessInstrument(Instrument instrument, User user);
        /// <summary>
        /// By default barcodeType is All, displayMessage is true and byPassConnectivity is false;
        /// BarcodeTypeToSearch is nested in ScanService, so this contract depends on that class.
        /// </summary>
        Task<Instrument> GetInstrumentByMarquage(string marquage, ScanService.BarcodeTypeToSearch barcodeType = ScanService.BarcodeTypeToSearch.All, bool displayMessage = true, bool byPassConnectivity = false);
        Task<List<Instrument>> GetInstrumentsByMarquageIdCrisOld(string marquage, bool displayMessage = true);
        Task<Instrument> GetInstrumentByBarcodeFromServer(string barcode, ScanService.BarcodeTypeToSearch barcodeType = ScanService.BarcodeTypeToSearch.All);
        Task<bool> IsInUserPerimeter(User user, string marquage);
        Task<UpdateResult> UpdateInstrumentsByMarquage(IList<string> marquages, Instrument instrument);
        bool IsInstrumentEligibleForInterventionRequest(Instrument instrument, List<string> unelligiblesIntruments);
        Task CreateInstrumentsUpdate(Instrument instrument, string localisation, string utilisateur);
        /// <summary>
        /// Overload of the single-instrument form, taking a list with the same localisation and
        /// user strings.
        /// </summary>
        Task CreateInstrumentsUpdate(List<Instrument> instruments, string localisation, string utilisateur);
        Task UpdateInstrumentsToPelratoVersion(List<string> instruments);
        Task<List<Instrument>> GetInstrumentsByMarquages(List<string> listElligiblesMarquages);
        Task<List<Instrument>> GetInstrumentForInterventionRequest(int offset, int limit, List<IFilteringCriteria> filteringCriterias);
        Task<InstrumentUser> GetInstrumentUserByMarquage(string marquage);
        Task<InstrumentsUpdate> GetInstrumentUpdateByMarquage(string marquage);
        Task UpdateAllFavoriteFromServer();
        Task SendAllFavorites();
        Task<List<InstrumentNotifications>> GetAllInstrumentNotifications(string login);
        Task<int> GetCountInstrumentsNotifications(string login);
        Task DeleteInstrumentsNotification(string login, InstrumentNotifications instrumentNotifications);
        Task DeleteAllInstrumentsNotifications(string login);
        Task<List<InstrumentNotifications>> FetchNotifications();
        /// <summary>
        /// removeOnServer defaults to false, so callers must pass true explicitly to request it.
        /// </summary>
        Task DeleteNotifications(List<InstrumentNotifications> notificationsToDelete, bool removeOnServer = false);
        Task InsertNotifications(List<InstrumentNotifications> notificationsToInsert);
        Task<List<InstrumentNotifications>> GetDeletedNotifications(string userLogin);
        Task DeleteInstrumentsUpdate(List<InstrumentsUpdate> instrumentsUpdatesToPush);
        /// <summary>
        /// limit defaults to 10 when the caller omits it.
        /// </summary>
        Task<List<string>> GetDistinctValuesForField(string field, string searchedText = "", int limit = 10);
    }
}
