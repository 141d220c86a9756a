/*
 * Backs the intervention-request form, both for a new request and for an opened preset.
 * InitializeSavedForm looks entries up in the lists, so it needs InitializeFormData to have run
 * first. InitializeFormData resets every choice, so calling it afterwards clears them again. The
 * choices live in separate properties and are written into PreferencesInterventionRequest only by
 * SavePreferencesInterventionRequest. The provider and sender details are copied into that object
 * as soon as they are fetched. Changes reach the page through PropertyChanged, raised for the
 * whole request after in-place edits, and through the OnProviderSet callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.Custom;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Models.Settings;
using MITEVEX.Services;
using Xamarin.Forms;
using Type = MITEVEX.Models.InterventionRequest.Type;

namespace MITEVEX.ViewModels.Settings
{
    /// <summary>
    /// The intervention-request form shared by the request wizard and the saved preferences pages:
    /// the reference lists, the current choices, the presets of the chosen type and their saving.
    /// </summary>
    public class PreferencesInterventionViewModel : BaseViewModel
    {
        private readonly IPreferencesInterventionService _preferencesInterventionService;
        private readonly IInterventionRequestService _interventionRequestService;
        private readonly INavigation _navigation;

        /// <summary>
        /// Name the preset had when it was opened, sent with an update so a renamed preset is
        /// still found.
        /// </summary>
        private string _oldSaveName;

        /// <summary>
        /// The form's model; its setter also derives _oldSaveName, CreateForm and FormTitle.
        /// </summary>
        private PreferencesInterventionRequest _preferencesInterventionRequest;
        private PreferencesInterventionRequest _selectedSave;
        private Type _selectedType;
        private List<Type> _typesList;
        private List<PreferencesInterventionRequest> _savesList;
        private int _savesListCount;
        private bool _createForm;
        private string _formTitle;
        private List<ServiceLocation> _serviceLocalisations;
        private ServiceLocation _serviceLocationSelected;
        private List<InterventionProviderType> _providersTypes;
        private InterventionProviderType _providersTypeSelected;
        /// <summary>
        /// Written directly through SetValue in two places, so that OnProviderSet is skipped there.
        /// </summary>
        private ISelectedTreeView_Model _provider;
        private List<Sender> _senders;
        private Sender _selectedSender;
        private List<CarrierMode> _carrierModes;
        private CarrierMode _selectedCarrierMode;
        private List<Carrier> _carriers;
        private Carrier _selectedCarrier;
        private bool _isCarrierModeOther;
        private bool _internetIsAvailable;

        /// <summary>
        /// Nothing in this class takes or releases this lock; that is left to the code using the
        /// view model.
        /// </summary>
        public Locker locker;

        /// <summary>
        /// Starts false and is never set true here.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Called each time a provider is chosen, so the page showing the form loads its details.
        /// </summary>
        public Action OnProviderSet;

        public PreferencesInterventionRequest PreferencesInterventionRequest
        {
            get => _preferencesInterventionRequest;
            set
            {
                // SetValue runs first, but the lines after it run even when the same instance is
                // assigned again.
                SetValue(ref _preferencesInterventionRequest, value);
                // A request without a name has never been saved: saving it creates a preset.
                _oldSaveName = value?.SaveName;
                // Example: a fresh request has SaveName null, so CreateForm is true. A preset
                // named "Atelier" gives CreateForm false and FormTitle "Atelier".
                CreateForm = _oldSaveName == null;
                // The type is read only at this moment, so choosing a type later does not change
                // the title of a new form.
                FormTitle = CreateForm ? SelectedType?.Name : _oldSaveName;
            }
        }

        public PreferencesInterventionRequest SelectedSave
        {
            get => _selectedSave;
            set => SetValue(ref _selectedSave, value);
        }

        public Type SelectedType
        {
            get => _selectedType;
            set => SetValue(ref _selectedType, value);
        }

        public List<Type> TypesList
        {
            get => _typesList;
            set => SetValue(ref _typesList, value);
        }

        public List<PreferencesInterventionRequest> SavesList
        {
            get => _savesList;
            set
            {
                SetValue(ref _savesList, value);
                // Recomputed on every set, and a null list counts as 0.
                SavesListCount = value == null ? 0 : value.Count;
            }
        }

        public int SavesListCount
        {
            get => _savesListCount;
            set => SetValue(ref _savesListCount, value);
        }

        public bool CreateForm
        {
            get => _createForm;
            set => SetValue(ref _createForm, value);
        }

        public string FormTitle
        {
            get => _formTitle;
            set => SetValue(ref _formTitle, value);
        }

        public List<ServiceLocation> ServiceLocalisations
        {
            get => _serviceLocalisations;
            set => SetValue(ref _serviceLocalisations, value);
        }

        public ServiceLocation ServiceLocationSelected
        {
            get => _serviceLocationSelected;
            set => SetValue(ref _serviceLocationSelected, value);
        }

        public List<InterventionProviderType> ProvidersTypes
        {
            get => _providersTypes;
            set => SetValue(ref _providersTypes, value);
        }

        public InterventionProviderType ProvidersTypeSelected
        {
            get => _providersTypeSelected;
            set => SetValue(ref _providersTypeSelected, value);
        }

        public IEnumerable<ISelectedTreeView_Model> InternalProviders { get; set; }

        public IEnumerable<ISelectedTreeView_Model> ExternalProviders { get; set; }

        public ISelectedTreeView_Model Provider
        {
            get => _provider;
            set
            {
                SetValue(ref _provider, value);
                // Invoked on every set, even when the value is unchanged or null.
                OnProviderSet?.Invoke();
            }
        }

        public List<Sender> Senders
        {
            get => _senders;
            set => SetValue(ref _senders, value);
        }

        public Sender SelectedSender
        {
            get => _selectedSender;
            set => SetValue(ref _selectedSender, value);
        }

        public List<CarrierMode> CarrierModes
        {
            get => _carrierModes;
            set => SetValue(ref _carrierModes, value);
        }

        /// <summary>
        /// Only the "other" mode needs a carrier, so the carrier picker follows this choice.
        /// </summary>
        public CarrierMode SelectedCarrierMode
        {
            get => _selectedCarrierMode;
            set
            {
                SetValue(ref _selectedCarrierMode, value);
                // Matching is on the exact Id. A carrier picked earlier is kept when the mode
                // changes, but saving ignores it unless the mode is "other".
                IsCarrierModeOther = value != null && value.Id == "other";
            }
        }

        public List<Carrier> Carriers
        {
            get => _carriers;
            set => SetValue(ref _carriers, value);
        }

        public Carrier SelectedCarrier
        {
            get => _selectedCarrier;
            set => SetValue(ref _selectedCarrier, value);
        }

        public bool IsCarrierModeOther
        {
            get => _isCarrierModeOther;
            set => SetValue(ref _isCarrierModeOther, value);
        }

        public bool InternetIsAvailable
        {
            get => _internetIsAvailable;
            set => SetValue(ref _internetIsAvailable, value);
        }

        public PreferencesInterventionViewModel(IPreferencesInterventionService preferencesInterventionService, IInterventionRequestService interventionRequestService, INavigation navigation)
        {
            _preferencesInterventionService = preferencesInterventionService;
            _interventionRequestService = interventionRequestService;
            _navigation = navigation;
            locker = new Locker();
            IsInitialized = false;
            // Assigned through the property, so the form starts in create mode. With no type
            // chosen yet, FormTitle is null.
            PreferencesInterventionRequest = new PreferencesInterventionRequest();
        }

        public async Task InitializeTypesList()
        {
            // Turned into a list so that the picker gets a fixed collection.
            TypesList = (await _preferencesInterventionService.GetInterventionRequestTypes()).ToList();
        }

        /// <summary>
        /// Loads the reference lists and puts the choices back to their defaults: nothing chosen
        /// but the logged-in user as sender.
        /// </summary>
        public async Task InitializeFormData()
        {
            // A snapshot taken at load time; nothing here updates it later.
            InternetIsAvailable = ConnectivityChecker.Instance.IsConnected();
            // The loads run one after another. If any of them throws, the later lists stay as they
            // were and the choices below are not reset.
            ServiceLocalisations = (await _interventionRequestService.GetInterventionRequestServiceLocations()).ToList();
            ProvidersTypes = (await _interventionRequestService.GetInterventionRequestProvidersTypes()).ToList();
            InternalProviders = await _interventionRequestService.GetInterventionRequestInternalProviders();
            ExternalProviders = await _interventionRequestService.GetInterventionRequestExternalProviders();
            Senders = (await _interventionRequestService.GetInterventionRequestSenders()).ToList();
            CarrierModes = (await _interventionRequestService.GetInterventionRequestCarrierModes()).ToList();
            Carriers = (await _interventionRequestService.GetInterventionRequestCarriers()).ToList();

            ServiceLocationSelected = null;
            ProvidersTypeSelected = null;
            // Cleared through SetValue with the property name, not through the setter, so
            // OnProviderSet does not fire and no details are fetched for an empty choice.
            SetValue(ref _provider, null, nameof(Provider));
            SelectedCarrierMode = null;
            SelectedCarrier = null;
            // Matched on the exact first and last names. Of two senders with the same names the
            // first wins, and no match leaves the sender unset.
            SelectedSender = Senders.FirstOrDefault(s => s.LastName == LoggedUser.user.LastName && s.FirstName == LoggedUser.user.FirstName);
        }

        /// <summary>
        /// Presets belong to a type, so there are none until a type is chosen.
        /// </summary>
        public async Task InitializeSavesList()
        {
            if (SelectedType == null)
            {
                // An empty list rather than null, so SavesListCount becomes 0 and the
                // duplicate-name check finds nothing to compare.
                SavesList = new List<PreferencesInterventionRequest>();
                return;
            }
            // Presets are fetched for both the logged user and the chosen type.
            SavesList = await _preferencesInterventionService.GetPreferencesInterventions(LoggedUser.user, SelectedType);
        }

        /// <summary>
        /// Selects in each list the entry the preset names. The provider is set without loading
        /// its details, so the supplier fields keep the preset's values.
        /// </summary>
        public void InitializeSavedForm()
        {
            var saved = PreferencesInterventionRequest;
            ServiceLocationSelected = ServiceLocalisations?.FirstOrDefault(l => l.Id == saved.LocationTypeID);
            // The saved string is compared with the provider type Id; "internal" selects the
            // internal tree below.
            ProvidersTypeSelected = ProvidersTypes?.FirstOrDefault(p => p.Id == saved.SupplierType);
            // Without a provider type there is no tree to search, so the provider ends up null.
            var providers = ProvidersTypeSelected == null ? null : (ProvidersTypeSelected.IsInternal() ? InternalProviders : ExternalProviders);
            // SupplierID is 0 when a preset was saved without a provider, which then matches
            // nothing unless a node has Id 0.
            SetValue(ref _provider, _findProvider(providers, saved.SupplierID), nameof(Provider));
            SelectedSender = Senders?.FirstOrDefault(s => s.Id == saved.SenderID);
            // Set through the property, so IsCarrierModeOther is recomputed before the carrier is
            // restored.
            SelectedCarrierMode = CarrierModes?.FirstOrDefault(c => c.Id == saved.CarrierMode);
            SelectedCarrier = Carriers?.FirstOrDefault(c => c.Id == saved.CarrierID);
            // The request object itself has not changed, so the notification is raised by hand to
            // refresh the bound fields.
            OnPropertyChanged(nameof(PreferencesInterventionRequest));
        }

        /// <summary>
        /// Copies the chosen provider's coordinates into the supplier fields of the form.
        /// </summary>
        public async Task SetProviderDetails()
        {
            // Provider must be set. The fetched values overwrite whatever supplier fields were
            // typed in or loaded from a preset.
            ProviderDetail providerDetail = await _interventionRequestService.GetInterventionRequestProviderDetail(Provider.Id);
            PreferencesInterventionRequest.SupplierName = providerDetail.Name;
            PreferencesInterventionRequest.SupplierAddress = providerDetail.Address;
            PreferencesInterventionRequest.SupplierPhone = providerDetail.Phone;
            PreferencesInterventionRequest.SupplierFax = providerDetail.Fax;
            PreferencesInterventionRequest.SupplierEmail = providerDetail.Email;
            OnPropertyChanged(nameof(PreferencesInterventionRequest));
        }

        /// <summary>
        /// Copies the sender's coordinates into the sender fields of the form; an unknown sender
        /// comes back as an empty user and clears them. An answer for a sender that is no longer
        /// the selected one is dropped, so the last selection's coordinates are the ones kept.
        /// </summary>
        public async Task UpdateSenderAttributes(string lastName, string firstName)
        {
            // The await gives the user time to pick another sender, hence the check that follows.
            User sender = await _interventionRequestService.GetSenderInfos(lastName, firstName);
            // The check compares against the names passed in, not against a sender object.
            if (SelectedSender?.LastName != lastName || SelectedSender?.FirstName != firstName)
            {
                return;
            }
            PreferencesInterventionRequest.SenderAddress = sender.Address;
            // The work phone is used; the mobile phone is not read.
            PreferencesInterventionRequest.SenderPhone = sender.WorkPhone;
            PreferencesInterventionRequest.SenderEmail = sender.EmailAddress;
            OnPropertyChanged(nameof(PreferencesInterventionRequest));
        }

        public async Task OpenNextPage(Page page)
        {
            await _navigation.PushAsync(page);
        }

        /// <summary>
        /// Throws a FormError naming the first required field that is missing or invalid.
        /// </summary>
        public bool CheckRequiredPrestationFields()
        {
            // The checks run in this order, so the first missing field, as listed here, is the one
            // reported.
            if (SelectedType == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Type d'intervention");
            }

            if (ServiceLocationSelected == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Lieu de la prestation");
            }

            if (ProvidersTypeSelected == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Type de prestataire");
            }

            if (Provider == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Prestataire");
            }

            // A blank or whitespace-only address counts as missing.
            if (string.IsNullOrWhiteSpace(PreferencesInterventionRequest.SupplierAddress))
            {
                throw FormError.Create(FormErrorType.Empty, "Adresse du prestataire");
            }

            if (string.IsNullOrWhiteSpace(PreferencesInterventionRequest.SupplierEmail))
            {
                throw FormError.Create(FormErrorType.Empty, "Email du prestataire");
            }

            // Reached only with a non-blank email, so only the format is checked here.
            if (!FormError.CheckEmailValid(PreferencesInterventionRequest.SupplierEmail))
            {
                throw FormError.Create(FormErrorType.InvalidEmail, "Email du prestataire");
            }

            if (SelectedSender == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Expéditeur");
            }

            if (string.IsNullOrWhiteSpace(PreferencesInterventionRequest.SenderAddress))
            {
                throw FormError.Create(FormErrorType.Empty, "Adresse de l'expéditeur");
            }

            if (SelectedCarrierMode == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Mode de transport");
            }

            // A carrier is required only when the mode is "other".
            if (IsCarrierModeOther && SelectedCarrier == null)
            {
                throw FormError.Create(FormErrorType.Empty, "Transporteur");
            }

            // Never returns false; every failure is an exception.
            return true;
        }

        /// <summary>
        /// Creates the preset, or updates it under the name it was opened with, then goes back to
        /// the list of presets.
        /// </summary>
        public async Task SavePreferencesInterventionRequest()
        {
            var preferences = PreferencesInterventionRequest;
            // Only the name and its uniqueness are checked here; the required-field checks above
            // are not run by saving.
            if (string.IsNullOrWhiteSpace(preferences.SaveName))
            {
                throw FormError.Create(FormErrorType.Empty, "Nom de la sauvegarde");
            }

            // Another entry with exactly the same name, compared case-sensitively, makes the name
            // taken. The entry that is preferences itself is skipped, so keeping a preset's own
            // name passes.
            if (SavesList != null && SavesList.Any(s => s != preferences && s.SaveName == preferences.SaveName))
            {
                throw FormError.Create(FormErrorType.AlreadyUsed, "Nom de la sauvegarde");
            }

            // The choices are copied into the request only now. Anything unselected is stored as 0
            // or null.
            preferences.UserLogin = LoggedUser.user.Login;
            // SelectedType is read without a null check, so a type must be chosen before saving.
            preferences.InterventionTypeID = SelectedType.Id;
            preferences.LocationTypeID = ServiceLocationSelected == null ? 0 : ServiceLocationSelected.Id;
            preferences.SupplierType = ProvidersTypeSelected?.Id;
            preferences.SupplierID = Provider == null ? 0 : Provider.Id;
            preferences.SenderID = SelectedSender == null ? 0 : SelectedSender.Id;
            preferences.CarrierMode = SelectedCarrierMode?.Id;
            // Example: mode "other" with a carrier stores the carrier's Id. Any other mode stores
            // 0, even if a carrier is still selected.
            preferences.CarrierID = IsCarrierModeOther && SelectedCarrier != null ? SelectedCarrier.Id : 0;

            // CreateForm reflects the request as it was assigned, so a preset renamed in the form
            // is still updated, not duplicated.
            if (CreateForm)
            {
                await _preferencesInterventionService.InsertPreferencesIntervention(preferences);
            }
            else
            {
                await _preferencesInterventionService.UpdatePreferencesInterventionRequest(preferences, _oldSaveName);
            }

            // Reached only if the store call did not throw; otherwise the page stays open and the
            // exception reaches the caller.
            await _navigation.PopAsync();
        }

        public async Task DeletePreferencesInterventionRequest()
        {
            // Unlike saving, a failure here goes to ExceptionHandler, and the page stays open
            // because PopAsync is skipped.
            try
            {
                await _preferencesInterventionService.DeletePreferencesInterventionRequestByUser(PreferencesInterventionRequest);
                await _navigation.PopAsync();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Walks the provider tree depth first for the node with the given id.
        /// </summary>
        private ISelectedTreeView_Model _findProvider(IEnumerable<ISelectedTreeView_Model> providers, int id)
        {
            // Also ends the recursion at a node whose Children is null.
            if (providers == null)
            {
                return null;
            }

            foreach (var provider in providers)
            {
                if (provider.Id == id)
                {
                    return provider;
                }

                // Example: for the tree [1 → [5, 6], 2] and id 6, node 1 is checked, then 5 and 6.
                // Node 6 is returned before node 2 is visited.
                var child = _findProvider(provider.Children, id);
                if (child != null)
                {
                    return child;
                }
            }

            // Not found anywhere in this subtree; the caller goes on with the next sibling.
            return null;
        }
    }
}
