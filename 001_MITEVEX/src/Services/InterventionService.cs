/*
 * Stores intervention requests in the local database after stamping each one with the user and
 * location chosen for the instrument update. When online, it then starts the intervention
 * synchronization popup. Offline, it tells the user the change is only local. Local insertion
 * always comes before the synchronization is started.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using MITEVEX.ViewModels.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.Services
{
	public class InterventionService : BaseService, IInterventionService
	{
        public delegate void InterventionEventHandler(List<Intervention> interventions);
        public object Navigation { get; private set; }
        public event InterventionEventHandler OnInterventionCreated;

        private IPageService _pageService;
        private IConnectivityChecker _connectivityChecker;
        private IUserMessages _userMessage;

        public InterventionService(IDatabase database, IWebServices webService, IPageService pageService, IConnectivityChecker connectivityChecker, IUserMessages userMessage) : base(database, webService)
		{
            _pageService = pageService;
            _connectivityChecker = connectivityChecker;
            _userMessage = userMessage;
        }

        /// <summary>
        /// When online, the method returns right after starting synchronization, so the
        /// local-change message is shown only when offline.
        /// </summary>
        public async Task CreateManyInterventions(List<Intervention> interventions, Dictionary<string, string> location)
        {
            await _createManyInterventionsLocally(interventions, location);

            if (_connectivityChecker.IsConnected())
            {
                // Si on a accès au réseau on démarre la synchronisation des demandes d'intervention
                // Dans la synchronisation on enverra un message de success ou warning
                _pageService.StartSynchronizationPage(SynchronizationStep.Step__sync_interventions, false, true);
                return;
            }

            _userMessage.ShowInfoMessage(AppResources.LOCAL_DATABASE_MODIFICATION);
        }

        /// <summary>
        /// Permet de créer des interventions uniquement en base de donnée
        /// </summary>
        /// <param name="interventions"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        private async Task _createManyInterventionsLocally(List<Intervention> interventions, Dictionary<string, string> location)
        {
            // Both location keys are optional, and a missing key sets the matching field to null.
            // For example, a dictionary with only localisation leaves UpdateInstrumentUser null.
            // Select changes and returns the same Intervention objects, so the caller's items are
            // modified too.
            var updatedInterventions = interventions.Select(i => 
            {
                i.UpdateInstrumentUser = location.ContainsKey("utilisateur") ? location["utilisateur"] : null;
                i.UpdateInstrumentLocation = location.ContainsKey("localisation") ? location["localisation"] : null;
                return i;
            }).ToList();

            await _database.InsertInterventionsAsync(updatedInterventions);
        }
    }
}
