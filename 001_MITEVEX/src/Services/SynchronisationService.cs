/*
 * Sends locally recorded data to the web services and pulls server changes back into the local
 * database, running only the steps whose flags are set, in a fixed order. Synchronize checks
 * connectivity, reads the highest local instrument timestamp and the user once, then runs each
 * step through SynchronizeElement, which turns a failing step into an error event so the later
 * steps still run. A timestamp of zero is treated as a first run, which changes what the
 * instrument and favourite steps do. The instrument pull shares its marquage lists through fields:
 * they are loaded in parallel, compared to link, unlink or find missing instruments, then fetched
 * in batches with progress events.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Views.Menu;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public class SynchronisationService : BaseService, ISynchronisationService
    {
        #region Variables

        private IBugService _bugService;
        private IInstrumentService _instrumentService;
        private IScanService _scanService;

        /// <summary>
        /// Number of marquages sent per instrument fetch request in _fetchInstruments.
        /// </summary>
        private const int LIMIT = 500;
        /// <summary>
        /// Number of interventions sent per request in _pushInterventions.
        /// </summary>
        private const int LIMIT_INTERVENTION = 20;

        /// <summary>
        /// Read once at the start of Synchronize, so every step, including favourites after the
        /// instrument pull, sees the value from before this run.
        /// </summary>
        private long _maxInstrumentTimestamp;
        private User _user;
        /// <summary>
        /// These four lists carry state from _loadPullInstrumentsData and
        /// _createAssociateNewInstrumentToUser into _fetchInstruments; SynchronizeInterventions
        /// also overwrites the last two before its own fetch.
        /// </summary>
        private List<string> _usersMarquagesFromServer;
        private List<string> _usersMarquages;
        private List<string> _missingInstruments;
        private List<string> _allMarquagesInDatabase;

        #endregion Variables

        #region Events

        /// <summary>
        /// Raised with a count done and a total, by both the intervention push and the instrument
        /// fetch.
        /// </summary>
        public event SynchronizationProgressHandler OnSynchronizationProgress;

        public event SynchronizationEndHandler OnSynchronizationEnd;

        public event SynchronizationChangedStepHandler OnSynchronizationChangedStep;

        public event SynchronizationErrorHandler OnSynchonizationError;

        #endregion Events

        #region Constructors

        public SynchronisationService(IDatabase database, IWebServices webService,
                                      IBugService bugService, IInstrumentService instrumentService,
                                      IScanService scanService) : base(database, webService)
        {
            _usersMarquagesFromServer = new List<string>();
            _usersMarquages = new List<string>();
            _missingInstruments = new List<string>();
            _allMarquagesInDatabase = new List<string>();
            _bugService = bugService;
            _instrumentService = instrumentService;
            _scanService = scanService;
        }

        #endregion Constructors

        #region Main Functions

        public async Task Synchronize(string userLogin, SynchronizationStep stepConfiguration, bool force = false)
        {
            try
            {
                // The network exception is caught by the generic handler below, so listeners still
                // get a Failed end event before it is rethrown.
                if (!ConnectivityChecker.Instance.IsConnected())
                {
                    throw new NetworkUnavailableException("network not available", AppResources.NETWORK_IS_NOT_AVAILABLE);
                }

                // Unless forced, a DEV environment reports success at once without reading the
                // database or calling any service.
                if (!force && AppResources.ENVIRONMENT.Contains("DEV"))
                {
                    this.OnSynchronizationEnd?.Invoke(SynchronisationStatus.Succeed);
                    return;
                }

                this._maxInstrumentTimestamp = await this._database.GetMaxTimestamp<Instrument>();
                // Steps that read _user fail inside their SynchronizeElement wrapper if no local
                // user matches the login.
                this._user = await this._database.GetUserByLogin(userLogin);

                // Each flag is tested on its own, so any combination runs, always in this order
                // regardless of how the flags were combined.
                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_connections))
                {
                    await SynchronizeElement(async () => await this.SynchronizeConnections());
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_scans))
                {
                    await SynchronizeElement(async () => await this.SynchronizeScans());
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_interventions))
                {
                    await SynchronizeElement(async () => await this.SynchronizeInterventions());
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_interventions_requests))
                {
                    await SynchronizeElement(async () => await this.SynchronizeInterventionRequests());
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_error_log))
                {
                    await SynchronizeElement(async () => await this.SynchronizeErrorLogs());
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_notification))
                {
                    await SynchronizeElement(async () => await this.SynchronizeNotifications(userLogin));
                }

                if (stepConfiguration.HasFlag(SynchronizationStep.Step__instruments))
                {
                    await SynchronizeElement(async () => await this.SynchronizeInstruments());
                }

                // After the instruments: the favourites pulled on a first run mark their links.
                if (stepConfiguration.HasFlag(SynchronizationStep.Step__sync_favorite))
                {
                    await SynchronizeElement(async () => await this.SynchronizeFavorites());
                }

                // Reached even when some steps failed, because SynchronizeElement swallows their
                // exceptions; those failures show only through the error event.
                this.OnSynchronizationEnd?.Invoke(SynchronisationStatus.Succeed);
            }
            catch (MalformedJsonException ex)
            {
                this.OnSynchronizationEnd?.Invoke(SynchronisationStatus.Failed);
                // The user-facing network message is attached to the exception before it is
                // rethrown to the caller.
                ExceptionHandler.SetUserMessage(ex, AppResources.NETWORK_ERROR);
                throw;
            }
            catch (Exception)
            {
                this.OnSynchronizationEnd?.Invoke(SynchronisationStatus.Failed);
                throw;
            }
        }


        /// <summary>
        /// Any exception from the step is discarded after raising the error event, which carries no
        /// detail; the next step then runs as normal.
        /// </summary>
        private async Task SynchronizeElement(Func<Task> func)
        {
            try
            {
                await func();
            }
            catch (Exception)
            {
                this.OnSynchonizationError?.Invoke();
            }
        }

        private async Task SynchronizeErrorLogs()
        {
            // Each log file is read, sent as a bug if it has content, then deleted; empty files
            // are deleted without being sent. If CreateBug throws, the loop stops and that file
            // and the rest stay for the next run.
            foreach (string filename in await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles))
            {
                var content = await App.FileHelper.GetFileContentFromDirectory(filename, ExceptionHandler.DirectoryLogFiles);
                if (content != string.Empty)
                {
                    await _bugService.CreateBug(content);
                }
                await App.FileHelper.DeleteFileFromDirectory(filename, ExceptionHandler.DirectoryLogFiles);
            }
        }

        public async Task SynchronizeFavorites()
        {
            // Zero means no instruments were stored before this run, so favourites are pulled from
            // the server; otherwise the local favourites are sent up.
            if (this._maxInstrumentTimestamp == 0)
            {
                await this._instrumentService.UpdateAllFavoriteFromServer();
            }
            else
            {
                await this._instrumentService.SendAllFavorites();
            }
        }

        public async Task SynchronizeNotifications(string userLogin)
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__sync_notification);

            // Notifications the server reports as deleted are removed first, with the flag set to
            // true, before the two full lists are compared.
            var deletedNotification = await this._instrumentService.GetDeletedNotifications(userLogin);
            await this._instrumentService.DeleteNotifications(deletedNotification, true);

            var serverNotifications = await this._instrumentService.FetchNotifications();
            var databaseNotifications = await this._instrumentService.GetAllInstrumentNotifications(userLogin);
            // Example: server {A, B} and local {B, C} give A to insert and C to delete, with the
            // flag false.
            var newNotifications = serverNotifications.Where(sn => !databaseNotifications.Contains(sn)).ToList();
            var notificationsToDelete = databaseNotifications.Where(dn => !serverNotifications.Contains(dn)).ToList();

            await this._instrumentService.InsertNotifications(newNotifications);
            await this._instrumentService.DeleteNotifications(notificationsToDelete, false);
        }

        public async Task SynchronizeInstruments()
        {
            // Local instrument changes are pushed before the pull; LastPullDate is set only if
            // both finish without throwing.
            await this._push();
            await this._pullInstruments();
            Menu.VIEW_MODEL.LastPullDate = DateTime.Now;
        }

        /// <summary>
        /// Synchronize the connection that were recorded when the user were in mode offline.
        /// In mode online all connection are automatically synchronized.
        /// </summary>
        /// <returns></returns>
        public async Task SynchronizeConnections()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__sync_connections);
            // Only ended connections are sent; after a successful post the table is truncated
            // except for the current connection. If the post throws, nothing is removed.
            List<Connection> connections = await _database.FindAllEndedConnectionsWithUtilizations();
            if (connections.Any())
            {
                await _webService.PostConnections(connections);
                await _database.TruncateConnectionExceptCurrent();
            }
        }

        public async Task SynchronizeScans()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__sync_scans);

            // Envois des scans
            List<Scan> scans = await this._scanService.GetNotAnalyzedScans(this._user.Login);
            if (scans.Any())
            {
                // The scans returned by the web service overwrite the matching local rows.
                List<Scan> saveScans = await this._webService.CreateManyScansHttpRequest(scans);
                await this._database.UpdateAllAsync(saveScans);
            }

            // Récupération des nouveaux scans
            var existingServerId = (await _scanService.GetAllScans(DateTime.MinValue, false))
                .Select(s => s.ServerId);
            // The server ids already held locally are sent so that only scans missing from this
            // device come back to be inserted.
            var missingScans = await _scanService.GetSomeScansWebserver(existingServerId.ToList());
            if (missingScans.Any())
            {
                await this._database.InsertModel(missingScans);
            }

            // Nettoyage des scans orphelins
            await _scanService.CleanLocaleDatabase(this._user.Login);
        }

        public async Task SynchronizeInterventions()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__sync_interventions);

            List<Intervention> interventions = await _database.FindAllLocalInterventions();
            // Connectivity is checked again because earlier steps may have taken time; if offline,
            // the interventions stay stored locally.
            if (interventions.Any() && ConnectivityChecker.Instance.IsConnected())
            {
                // Interventions are grouped by their two instrument-update settings, since one
                // fields dictionary is built per group and sent with every request of that group.
                var groupedInterventionsByLocationAndUser = interventions.GroupBy(x =>
                    new { x.UpdateInstrumentLocation, x.UpdateInstrumentUser }
                );
                foreach (var groupInter in groupedInterventionsByLocationAndUser)
                {
                    var fieldsUpdateInstruments = Intervention.BuildUpdateFieldsDictionary(groupInter.Key.UpdateInstrumentLocation, groupInter.Key.UpdateInstrumentUser);
                    await this._pushInterventions(groupInter.ToList(), fieldsUpdateInstruments);
                }

                if (groupedInterventionsByLocationAndUser != null && groupedInterventionsByLocationAndUser.Any())
                {
                    // Shown once after all groups are pushed; the grouping is never empty here
                    // because the list had items.
                    App.UserMessages.ShowInfoMessage(
                        string.Format(AppResources.SYNCHRONIZATION_MESSAGE_STEP_SYNC_INTERVENTIONS)
                    );
                }

                // The pushed marquages become the local set for _fetchInstruments and the missing
                // list is emptied, so the fetch only refreshes those the server lists as updated
                // since _maxInstrumentTimestamp; with a zero timestamp it fetches nothing.
                _allMarquagesInDatabase = interventions.Select(i => i.Marquage).ToList();
                _missingInstruments = new List<string>();
                await this._fetchInstruments();
            }
        }

        private async Task _pushInterventions(List<Intervention> interventions, Dictionary<string, string> fieldsUpdateInstruments)
        {
            // Envoi des interventions
            int totalCountInterventions = interventions.Count;
            UpdateResult result = new UpdateResult(0, 0, 0, new List<string>());

            // With 20 or fewer interventions the whole list is one slice and the loop runs once.
            int currentCountInterventions = LIMIT_INTERVENTION > totalCountInterventions ? totalCountInterventions : LIMIT_INTERVENTION;

            for (int offsetIntervention = 0; offsetIntervention < totalCountInterventions; offsetIntervention += LIMIT_INTERVENTION)
            {
                // Shortens only the last slice. Example with 45: offsets 0 and 20 take 20 each; at
                // offset 40, 40 is greater than 25, so the slice is 45 - 40 = 5.
                if (offsetIntervention > totalCountInterventions - LIMIT_INTERVENTION
                    && totalCountInterventions > LIMIT_INTERVENTION)
                {
                    currentCountInterventions = totalCountInterventions - offsetIntervention;
                }

                List<Intervention> SectionOfInterventions = interventions.GetRange(offsetIntervention, currentCountInterventions);

                result += await this._webService.CreateManyInterventions(SectionOfInterventions, fieldsUpdateInstruments);

                // Each slice is deleted locally only after its request returns, so a failure
                // leaves that slice and the rest stored for the next run.
                await this._database.DeleteInterventions(SectionOfInterventions);
                // For the 45 example, progress is reported as 20/45, 40/45 and 45/45.
                this.OnSynchronizationProgress?.Invoke(offsetIntervention + currentCountInterventions, totalCountInterventions);
            }
        }

        public async Task SynchronizeInterventionRequests()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__sync_interventions_requests);

            List<InterventionRequestModel> interventionsRequests = await _database.FindAllLocalInterventionRequests();
            if (interventionsRequests.Any() && ConnectivityChecker.Instance.IsConnected())
            {
                foreach (InterventionRequestModel mod in interventionsRequests)
                {
                    // Every request is sent with ReturnPDFDocument cleared before the single bulk
                    // request.
                    mod.ReturnPDFDocument = false;
                }

                await this._webService.CreateManyInterventionRequestsHttpRequest(interventionsRequests);
                // The whole table is emptied after the bulk send; if the send throws, nothing is
                // removed.
                await _database.TruncateInterventionRequests();
            }
        }

        private async Task _pullInstruments()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__prepare_download_instruments);

            // Order matters: the lists loaded here feed the link step, which sets
            // _missingInstruments for the fetch, and the cleanup runs last on the final links.
            await _loadPullInstrumentsData();
            await _createAssociateNewInstrumentToUser();

            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__download_instruments);
            await _fetchInstruments();

            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__optimize_instruments);
            await this._database.CleanupInstrumentuserAssociation(_user.LocalId);
        }

        private async Task _loadPullInstrumentsData()
        {
            // The three reads run in parallel; results follows the argument order, so index 0 is
            // the server list, 1 the user's local links and 2 every local marquage.
            var results = await Task.WhenAll(
                            _webService.GetAllMarquageForUser(),
                            _database.GetUserMarquages(this._user.LocalId),
                            Task.Run(async () => (await _database.GetAllInstruments()).Select(i => i.Marquage).ToList())
                        );
            _usersMarquagesFromServer = results[0];
            _usersMarquages = results[1];
            _allMarquagesInDatabase = results[2];
        }

        private async Task _createAssociateNewInstrumentToUser()
        {
            //Marquage à ajouter dans LinkIntrumentUser
            var needLinkInstrument = _usersMarquagesFromServer.Except(_usersMarquages).ToList();

            //Cas 1 :
            //Instrument existant dans la base mais n'appartenant pas encore à l'utilisateur connecté
            //On ajoute juste le lien entre l'utilisateur et l'instrument dans la table ad_link_instrument_user
            List<string> existingNeedLinkInstrument = needLinkInstrument.Intersect(_allMarquagesInDatabase).ToList();

            //Cas 2 :
            //Instruments non existants dans la base
            //Il faut récupérer l'instrument complet depuis le serveur web, le sauvegarder
            //puis créer le lien dans la table ad_link_instrument_user
            _missingInstruments = needLinkInstrument.Except(existingNeedLinkInstrument).ToList();

            //Cas 3 :
            //Instrument appartenant à l'utilisateur dans la base qui n'est pas renvoyé par le serveur
            //Il faut le supprimer de la table ad_link_instrument_user
            var needRemoveLinkInstrument = _usersMarquages.Except(_usersMarquagesFromServer).ToList();

            // Cas 1
            if (existingNeedLinkInstrument.Count > 0)
            {
                await _database.AssociateInstrumentsToUser(_user.LocalId, existingNeedLinkInstrument);
            }

            // Cas 3
            if (needRemoveLinkInstrument.Count > 0)
            {
                await _database.RemoveAssociationInstrumentToUser(_user.LocalId, needRemoveLinkInstrument);
            }
        }

        private async Task _fetchInstruments()
        {
            bool syncIsFinished = false;
            int offset = 0;
            int numberOfInstrumentsNotSyncBecauseOfFailure = 0;
            int numberOfSyncedInstruments = 0;
            List<string> instrumentToFetch;

            // Récupération de tous les marquages de la base contenus dans la table ad_instruments_update
            if (this._maxInstrumentTimestamp != 0)
            {
                // The server returns marquages changed since the local timestamp; only those
                // already stored locally are kept for a refresh.
                List<string> allMarquageFromServer = await _webService.GetMarquageInstrumentsToUpdate(this._maxInstrumentTimestamp);
                List<string> existingMarquageInDatabaseToUpdate = _allMarquagesInDatabase.Intersect(allMarquageFromServer).ToList();

                // The stored ones to refresh come first, followed by the missing ones to download.
                instrumentToFetch = existingMarquageInDatabaseToUpdate.Concat(_missingInstruments).ToList();
            }
            else
            {
                // On a first run nothing stored can be out of date, so only the missing
                // instruments are fetched.
                instrumentToFetch = _missingInstruments;
            }

            int numberOfInstrumentsToSync = instrumentToFetch.Count;
            if (numberOfInstrumentsToSync == 0)
            {
                // Nothing to fetch means no request and no progress event.
                return;
            }

            do
            {
                // Takes the remaining count when it is under LIMIT. Example with 1230: batches of
                // 500, 500, then 230.
                int overrideLimit = (numberOfInstrumentsToSync - offset) < LIMIT ? (numberOfInstrumentsToSync - offset) : LIMIT;
                List<string> currentRangeInstrumentToFetch = instrumentToFetch.GetRange(offset, overrideLimit);

                List<Instrument> fetchedListInstruments = await _webService.GetListOfInstrumentFromMarquage(currentRangeInstrumentToFetch);

                // result[0] is added to the synced count and result[1] is compared with the number
                // fetched in this batch.
                int[] result = await this._database.InsertOrUpdateInstrument(fetchedListInstruments);
                numberOfSyncedInstruments += result[0];

                // Instruments the database did not accept are counted and taken off the progress
                // total reported below; every marquage of the list is still fetched.
                if (fetchedListInstruments.Count != result[1])
                {
                    numberOfInstrumentsNotSyncBecauseOfFailure += (fetchedListInstruments.Count - result[1]);
                }

                // Decided before offset moves on; for 1230 it becomes true after the batch
                // starting at 1000.
                syncIsFinished = (offset + overrideLimit) >= numberOfInstrumentsToSync;
                offset += overrideLimit;

                // mise à jour de la table de liaison entre l'instrument et l'utilisateur
                List<string> linkNeededToAdd = currentRangeInstrumentToFetch.Intersect(_missingInstruments).ToList();
                // Only marquages of this batch that were missing get a user link, so links follow
                // the saved instruments batch by batch.
                if (linkNeededToAdd.Count > 0)
                {
                    await _database.AssociateInstrumentsToUser(_user.LocalId, linkNeededToAdd);
                }

                // The total shrinks by the failures so far; with 1230 to fetch and 3 not accepted,
                // the total reported is 1227.
                this.OnSynchronizationProgress?.Invoke(numberOfSyncedInstruments, numberOfInstrumentsToSync - numberOfInstrumentsNotSyncBecauseOfFailure);
            } while (!syncIsFinished);
        }


        private async Task _push()
        {
            this.OnSynchronizationChangedStep?.Invoke(SynchronizationStep.Step__upload_instruments);

            JObject json = new JObject();
            JArray items = new JArray();
            List<InstrumentsUpdate> instrumentsUpdatesToPush = await _database.GetItemsToPush<InstrumentsUpdate>();

            // Returns before building the request when nothing is pending, so no empty push is
            // sent.
            if (instrumentsUpdatesToPush.Count == 0)
                return;

            foreach (InstrumentsUpdate instrumentsUpdate in instrumentsUpdatesToPush)
            {
                items.Add(instrumentsUpdate.GetJsonToPush(this._user));
            }

            // All pending updates go in one request as a JSON object whose "items" array holds
            // each update's JSON for this user.
            json.Add("items", items);

            var jsonContent = json.ToString();

            await this._webService.PushInstrumentsUpdates(jsonContent);

            foreach (InstrumentsUpdate instrumentsUpdate in instrumentsUpdatesToPush)
            {
                // The flag is set only in memory on the list about to be deleted.
                instrumentsUpdate.Sync_Sent = true;
            }

            // Deleted only after the push returns; if it throws, the updates stay pending for the
            // next run.
            await this._instrumentService.DeleteInstrumentsUpdate(instrumentsUpdatesToPush);
        }
        #endregion Main Functions
    }
}
