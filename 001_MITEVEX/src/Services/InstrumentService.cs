/*
 * Moves instrument data between the local database and the server web service, and uses
 * IConnectivityChecker to decide whether a change also goes to the server. Favorites, batch
 * updates and notification deletions are written to the local store, and they are sent to the
 * server only when a connection is reported. Lookups by marquage read the local store. Where no
 * database method exists, raw SQL is built with SqlQueryBuilder. Batch updates go through
 * InstrumentUpdateHelper, which receives this service. Several methods read LoggedUser.user, so a
 * user must be logged in before they are called.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.ViewModels.Filtering;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.Services
{
    public class InstrumentService : BaseService, IInstrumentService
    {
        /// <summary>
        /// Checked at call time by each write that may also reach the server.
        /// </summary>
        private IConnectivityChecker _connectivityHelper;
        private readonly IUserMessages _userMessages;

        public InstrumentService(IDatabase database, IWebServices webService, IConnectivityChecker connectivityHelper, IUserMessages userMessages) : base(database, webService)
        {
            _connectivityHelper = connectivityHelper;
            _userMessages = userMessages;
        }

        public async Task UpdateLocalInstrument(Instrument instrumentToUpdate)
        {
            await _database.UpdateInstrument(instrumentToUpdate);
        }

        /// <summary>
        /// The Favorite flag is written to the local row first and is then mirrored to the server
        /// as a create or remove call, only when online. Offline, only the local row changes.
        /// </summary>
        public async Task UpdateLocalInstrumentUser(InstrumentUser instrumentUserToUpdate)
        {
            // mise à jour locale
            var queryBuilder = new SqlQueryBuilder($"UPDATE InstrumentUser SET Favorite = {(instrumentUserToUpdate.Favorite ? 1 : 0)}");
            // Both conditions restrict the UPDATE to the single row for this user and instrument
            // pair. The flag itself is written into the statement as 1 or 0.
            queryBuilder.AddWhere(SqlExpressionCompiler.Equal("UserId"), instrumentUserToUpdate.UserId);
            queryBuilder.AddWhere(SqlExpressionCompiler.Equal("InstrumentId"), instrumentUserToUpdate.InstrumentId);

            await _database.ExecuteQuery(queryBuilder.Build());

            if (_connectivityHelper.IsConnected())
            {
                if (instrumentUserToUpdate.Favorite)
                {
                    await _webService.CreateFavorite(instrumentUserToUpdate.InstrumentId);
                }
                else
                {
                    await _webService.RemoveFavorite(instrumentUserToUpdate.InstrumentId);
                }
            }
        }

        /// <summary>
        /// The server's full favorite list is handed to the database, to be set for the logged-in
        /// user.
        /// </summary>
        public async Task UpdateAllFavoriteFromServer()
        {
            // Récupérer tous les favoris de l'utilisateur sur le serveur
            var favoritesFromServer = await _webService.GetAllFavorites();

            await _database.SetFavoritesForUser(LoggedUser.user, favoritesFromServer);
        }

        /// <summary>
        /// Only the Marquage of each local favorite is sent, so the server receives a list of
        /// strings and not full records.
        /// </summary>
        public async Task SendAllFavorites()
        {
            // Récupérer la liste de tous les favoris depuis la base locale
            var localFavorites = await _database.GetAllFavorites(LoggedUser.user.LocalId);
            // Envoyer cette liste à la fonction de synchronisation des favoris
            await _webService.SendAllFavorites(localFavorites.Select(i => i.Marquage).ToList());
        }

        public async Task<Collection<Instrument>> GetInstrumentsAsync(
            int offset,
            int limit,
            User user,
            List<IFilteringCriteria> filteringCriterias,
            bool isMyInstrumentsOrderedByVerificationDate)
        {
            return await _database.GetInstrumentsByUserAsync(offset, limit, user, filteringCriterias, isMyInstrumentsOrderedByVerificationDate);
        }

        public async Task<int> GetInstrumentsCountAsync(User user, List<IFilteringCriteria> filteringCriterias, bool searchBySection)
        {
            return await _database.GetInstrumentsCountByUserAsync(user, filteringCriterias, searchBySection);
        }

        public async Task<int> CanUserAccessInstrument(Instrument instrument, User user)
        {
            return await _database.CanUserAccessInstrument(instrument, user);
        }

        /// <summary>
        /// Looks for InstrumentUser rows of this user whose InstrumentId equals the marquage. Both
        /// sides are lowercased, so abc-1 matches a stored ABC-1. Any matching row gives true.
        /// </summary>
        public async Task<bool> IsInUserPerimeter(User user, string marquage)
        {
            var qb = new SqlQueryBuilder("SELECT InstrumentId FROM InstrumentUser");
            qb.AddWhere(SqlExpressionCompiler.Equal("UserId"), user.LocalId);
            qb.AddWhere(SqlExpressionCompiler.Equal(SqlExpressionCompiler.ToLower("InstrumentId")), marquage.ToLower());
            var instrumentsUser = await _database.ExecuteQuery<InstrumentUser>(qb.Build());

            return instrumentsUser.Count > 0 ? true : false;
        }

        /// <summary>
        /// Récupère le matériel en base locale avec le marquage passé en paramètre.
        /// </summary>
        /// <param name="marquage">Marquage de l'instrument à rechercher.</param>
        /// <param name="barcodeType"></param>
        /// <param name="displayMessage"></param>
        /// <returns>Renvoie un objet Instrument correspondant aux informations du matériel.</returns>
        public async Task<Instrument> GetInstrumentByMarquage(
            string marquage, 
            ScanService.BarcodeTypeToSearch barcodeType = ScanService.BarcodeTypeToSearch.All, 
            bool displayMessage = true,
            bool byPassConnectivity = false)
        {
            // barcodeType is passed through unchanged to the database lookup.
            Instrument instrument = await _database.GetInstrumentByMarquageOrAncienMarquageOrIdCrisAsync(marquage, barcodeType);

            // When nothing is found and displayMessage is true, an InstrumentNotFoundException is
            // thrown that carries a technical message and a localized user message. With
            // displayMessage false, the caller receives null and must check for it.
            if (instrument == null && displayMessage)
            {
                throw new InstrumentNotFoundException(
                    $"Failed to find the instrument '{marquage}' in the local database", 
                    string.Format(AppResources.INSTRUMENT_NOT_FOUND, marquage)
                );
            }
            return instrument;
        }

        public async Task<List<Instrument>> GetInstrumentsByMarquageIdCrisOld(string marquage, bool displayMessage = true)
        {
            return await _database.GetInstrumentsByMarquageAncienMarquageIdCris(marquage);
        }

        /// <summary>
        /// Récupère depuis le serveur le matériel avec le code-barres passé en paramètre.
        /// </summary>
        /// <param name="barcode">Code-barres de l'instrument à rechercher.</param>
        /// <returns>Renvoie une représentation du matériel sous la forme d'un objet Instrument.</returns>
        public async Task<Instrument> GetInstrumentByBarcodeFromServer(string barcode, ScanService.BarcodeTypeToSearch barcodeType)
        {
            return await _webService.GetInstrumentByBarcode(barcode, barcodeType);
        }

        /// <summary>
        /// Met à jour une liste d'instruments avec les informations envoyées.
        /// </summary>
        /// <param name="marquages">Liste des marquages des instruments à mettre à jour</param>
        /// <param name="instrument">Informations du matériel à utiliser pour la mise à jour.</param>
        /// <returns>UpdateResult</returns>
        public async Task<UpdateResult> UpdateInstrumentsByMarquage(IList<string> marquages, Instrument instrument)
        {
            return await _webService.UpdateInstrumentsByMarquage(marquages, instrument);
        }

        /// <summary>
        /// Détermine si le matériel peut faire l'objet d'une demande d'intervention ou non.
        /// </summary>
        /// <returns><c>true</c>, si le matériel peut faire l'objet d'une demande d'intervention, <c>false</c> autrement.</returns>
        /// <param name="instrument">Matériel à vérifier.</param>
        /// <param name="unelligiblesIntruments">Liste des marquages des matériels inéligibles.</param>
        public bool IsInstrumentEligibleForInterventionRequest(Instrument instrument, List<String> unelligiblesIntruments)
        {
            // An instrument is eligible only when it is not Encours and its Marquage is absent
            // from the list. List Contains uses exact, case-sensitive string equality.
            return !instrument.Encours && !unelligiblesIntruments.Contains(instrument.Marquage);
        }

        /// <summary>
        /// Ajouter un instrument aux modifications
        /// </summary>
        public async Task CreateInstrumentsUpdate(Instrument instrument, string localisation, string utilisateur)
        {
            // The single instrument is wrapped in a one-item list, so both overloads share the
            // same path.
            await CreateInstrumentsUpdate(new List<Instrument>() { instrument }, localisation, utilisateur);
        }

        /// <summary>
        /// Builds one InstrumentsUpdate that holds an InstrumentAttr for each instrument. Online,
        /// the helper sends the update, and the instruments are then patched and saved locally.
        /// </summary>
        public async Task CreateInstrumentsUpdate(List<Instrument> instruments, string localisation, string utilisateur)
        {
            // The helper receives this service and _userMessages, along with the target location
            // and user.
            InstrumentUpdateHelper instrumentUpdateHelper = new InstrumentUpdateHelper(localisation, utilisateur, this, _userMessages);
            InstrumentsUpdate instrumentsUpdate = instrumentUpdateHelper.CreateInstrumentUpdate();

            foreach(var instrument in instruments)
            {
                InstrumentAttr instrumentAttr = instrumentUpdateHelper.CreateInstrumentAttr(instrument);
                instrumentsUpdate.Instruments.Add(instrumentAttr);
            }

            // Offline, only the update record is stored in the local database, and the user is
            // told the change is local.
            if (_connectivityHelper.IsConnected())
            {
                // si on a accès au réseau
                await instrumentUpdateHelper.MakeUpdate(instrumentsUpdate);

                var instrumentUpdated = new List<Instrument>();
                foreach (var instrument in instruments)
                {
                    // An empty string means that field stays as it is, so localisation "" with a
                    // user value changes only Utilisateur.
                    if (utilisateur != "")
                    {
                        instrument.Utilisateur = utilisateur;
                    }
                    if (localisation != "")
                    {
                        instrument.Localisation = localisation;
                    }
                    // The caller's Instrument objects are modified in place, so after the call
                    // they already carry the new values.
                    instrumentUpdated.Add(instrument);
                }

                await UpdateAllInDatabase(instrumentUpdated); // mise à jour de l'instrument dans la base locale
            }
            else
            {
                // on met à jour la base locale
                await _database.InsertInstrumentsUpdateAsync(instrumentsUpdate);

                // on affiche un message de warning à l'utilisateur
                _userMessages.ShowInfoMessage(AppResources.LOCAL_DATABASE_MODIFICATION);
            }
        }

        public async Task<InstrumentsUpdate> GetInstrumentUpdateByMarquage(string marquage)
        {
            return await _database.FindLastInstrumentUpdateByMarquage(marquage);
        }

        /// <summary>
        /// Fetches the listed instruments in their Pelrato form from the server and inserts or
        /// updates them locally.
        /// </summary>
        public async Task UpdateInstrumentsToPelratoVersion(List<string> instruments)
        {
            // récupérer les données des instruments en version Pelrato
            var modifiedInstruments = await _webService.GetPelratoVersionOfInstruments(instruments);

            // insérer ou mettre à jour les instruments dans la base de données
            await _database.InsertOrUpdateInstrument(modifiedInstruments);
        }

        /// <summary>
        /// In receives the number of marquages so the clause matches the list's size, and the array
        /// supplies the values.
        /// </summary>
        public async Task<List<Instrument>> GetInstrumentsByMarquages(List<string> listElligiblesMarquages)
        {
            var queryBuilder = new SqlQueryBuilder("SELECT * FROM Instrument");
            queryBuilder.AddWhere(SqlExpressionCompiler.In("Marquage", listElligiblesMarquages.Count), listElligiblesMarquages.ToArray());

            return await _database.ExecuteQuery<Instrument>(queryBuilder.Build());
        }

        public Task<List<Instrument>> GetInstrumentForInterventionRequest(int offset, int limit, List<IFilteringCriteria> filteringCriterias)
        {
            return _database.GetEligibleInstrumentsForInterventionRequests(offset, limit, filteringCriterias);
        }

        /// <summary>
        /// The lookup is scoped to LoggedUser.user.LocalId, so a logged-in user must be set.
        /// </summary>
        public async Task<InstrumentUser> GetInstrumentUserByMarquage(string marquage)
        {
            return await _database.GetUserInstrumentByMarquage(LoggedUser.user.LocalId, marquage);
        }

        /// <summary>
        /// Each row the database returns is read back by reflection through ClassHelper, and the
        /// named field is cast to string. The field must therefore name a string property. An empty
        /// result returns a new empty list.
        /// </summary>
        public async Task<List<string>> GetDistinctValuesForField(string field, string searchedText = "", int limit = 10)
        {
            var instrumentFields = await _database.GetAllDistinctValuesForFieldForInstrument(field, searchedText, limit);

            if (!instrumentFields.Any())
            {
                return new List<string>();
            }

            return instrumentFields.Select(i => (string)ClassHelper.GetValueFromClassProperty(field, i)).ToList();
        }

        public async Task<List<InstrumentNotifications>> GetAllInstrumentNotifications(string login)
        {
            return await _database.GetAllInstrumentsNotifications(login);
        }

        public async Task<int> GetCountInstrumentsNotifications(string login)
        {
            return await _database.GetCountInstrumentsNotifications(login);
        }

        /// <summary>
        /// When online, the server delete runs first. The local delete then receives the connected
        /// flag, which tells the database whether the server was reached.
        /// </summary>
        public async Task DeleteInstrumentsNotification(string login, InstrumentNotifications instrumentNotifications)
        {
            var connected = _connectivityHelper.IsConnected();

            if (connected)
            {
                await _webService.DeleteNotifications(new List<InstrumentNotifications>() { instrumentNotifications });
            }
            await _database.DeleteInstrumentsNotification(login, instrumentNotifications.Id, connected);
        }

        /// <summary>
        /// When online, every local notification for the login is read first so the server receives
        /// the full list. Offline, only the local delete runs, with connected set to false.
        /// </summary>
        public async Task DeleteAllInstrumentsNotifications(string login)
        {
            var connected = _connectivityHelper.IsConnected();

            if (connected)
            {
                var notifications = await GetAllInstrumentNotifications(login);

                await _webService.DeleteNotifications(notifications);
            }
            await _database.DeleteAllInstrumentsNotifications(login, connected);
        }

        public async Task<List<InstrumentNotifications>> FetchNotifications()
        {
            return await _webService.FetchNotifications();
        }

        /// <summary>
        /// The local delete always runs first and the server is called only when asked, so a server
        /// failure comes after the local rows are already removed.
        /// </summary>
        public async Task DeleteNotifications(List<InstrumentNotifications> notificationsToDelete, bool removeOnServer = false)
        {
            await _database.DeleteNotifications(notificationsToDelete);

            if (removeOnServer)
            {
                await _webService.DeleteNotifications(notificationsToDelete);
            }
        }

        public async Task InsertNotifications(List<InstrumentNotifications> notificationsToInsert)
        {
            await _database.InsertNotifications(notificationsToInsert);
        }

        public async Task<List<InstrumentNotifications>> GetDeletedNotifications(string userLogin)
        {
            return await _database.GetDeletedNotifications(userLogin);
        }

        public async Task DeleteInstrumentsUpdate(List<InstrumentsUpdate> instrumentsUpdatesToPush)
        {
            await _database.DeleteInstrumentsUpdate(instrumentsUpdatesToPush);
        }
    }
}
