/*
 * Drives the instrument detail card: it shows whether the instrument is marked favorite and flags
 * location and user values that differ from a pending local update. It lets the user edit those
 * two values through a popup or toggle the favorite. The constructor copies the instrument's
 * location and user into the bindable Localisation and User properties. InitializeInstrumentCard
 * must then run to load the favorite icon and apply any stored update. Favorite changes are saved
 * locally and broadcast as "ChangedFavoriteStatus", and ReloadInstrument refetches the instrument
 * by Marquage.
 */
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.Components;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.InstrumentCard
{
    public class InstrumentCardViewModel : BaseViewModel
    {
        private INavigation _navigation;
        private IInstrumentService _instrumentService;
        private IAppColorService _appColorService;
        private IConnectivityChecker _connectivityHelper;
        private Instrument _instrument;

        // The instrument localisation has changed since the last CONNECTED Sync (MAJ)
        private bool _localisationHasUpdate;

        // The instrument user has changed since the last CONNECTED Sync (MAJ)
        private bool _utilisateurHasUpdate;

        /// <summary>
        /// Icon name and color always change together from the favorite state: "md-notifications"
        /// with the blue theme color when favorite, "md-notifications-none" with grey otherwise.
        /// </summary>
        private string _favoriteIcon;
        private Color _favoriteIconColor;
        private bool _modifyData;
        private string localisation;
        private string user;
        private bool isUserAuthorized;
        private ICommand _onClickIdentificationTab;
        private ICommand _onClickMetrologyTab;
        private ICommand _onClickAdministrationTab;
        
        // The instrument localisation has changed since the last CONNECTED Sync (MAJ)
        public bool LocalisationHasUpdate
        {
            get
            {
                return _localisationHasUpdate;
            }
            set
            {
                // The font attribute is computed from this flag, so its change has to be announced
                // separately for bindings to refresh.
                SetValue(ref _localisationHasUpdate, value);
                OnPropertyChanged("LocalisationFontAttribute");
            }
        }

        // The instrument user has changed since the last CONNECTED Sync (MAJ)
        public bool UtilisateurHasUpdate
        {
            get
            {
                return _utilisateurHasUpdate;
            }
            set
            {
                SetValue(ref _utilisateurHasUpdate, value);
                // Announces UtilisationFontAttribute, the computed property that reads this flag.
                OnPropertyChanged("UtilisationFontAttribute");
            }
        }

        public Instrument Instrument
        {
            get { return _instrument; }
            set { SetValue(ref _instrument, value); }
        }

        public string FavoriteIcon
        {
            get
            {
                return _favoriteIcon;
            }
            set
            {
                SetValue(ref _favoriteIcon, value);
            }
        }

        public Color FavoriteIconColor
        {
            get
            {
                return _favoriteIconColor;
            }
            set
            {
                SetValue(ref _favoriteIconColor, value);
            }
        }

        public bool ModifyData
        {
            get { return _modifyData; }
            set { SetValue(ref _modifyData, value); }
        }

        public string Localisation
        {
            get { return localisation; }
            set { SetValue(ref localisation, value); }
        }

        public FontAttributes LocalisationFontAttribute
        {
            get
            {
                // Italic when the flag is set and None otherwise; the property has no setter and
                // relies on the flag's setter to announce changes.
                return LocalisationHasUpdate ? FontAttributes.Italic : Xamarin.Forms.FontAttributes.None;
            }
        }

        public string User
        {
            get { return user; }
            set { SetValue(ref user, value); }
        }

        public FontAttributes UtilisationFontAttribute
        {
            get
            {
                return UtilisateurHasUpdate ? FontAttributes.Italic : Xamarin.Forms.FontAttributes.None;
            }
        }

        public bool IsUserAuthorized
        {
            get { return isUserAuthorized; }
            set { SetValue(ref isUserAuthorized, value); }
        }

        public ICommand OnClickIdentificationTab
        {
            get { return _onClickIdentificationTab; }
            set { SetValue(ref _onClickIdentificationTab, value); }
        }

        public ICommand OnClickMetrologyTab
        {
            get { return _onClickMetrologyTab; }
            set { SetValue(ref _onClickMetrologyTab, value); }
        }

        public ICommand OnClickAdministrationTab
        {
            get { return _onClickAdministrationTab; }
            set { SetValue(ref _onClickAdministrationTab, value); }
        }

        public InstrumentCardViewModel(IInstrumentService instrumentService, IConnectivityChecker connectivityHelper, INavigation navigation,
            IAppColorService appColorService, Instrument instrument)
        {
            this._instrumentService = instrumentService;
            this._navigation = navigation;
            this._appColorService = appColorService;
            this._connectivityHelper = connectivityHelper;

            this.IsUserAuthorized = false;
            Instrument = instrument;

            // Copied once: later changes to Instrument.Localisation or Instrument.Utilisateur by
            // InitializeInstrumentCard or EditData do not update these two properties. Instrument
            // must be non-null here.
            Localisation = Instrument.Localisation;
            User = Instrument.Utilisateur;
            ModifyData = false;
        }

        public async Task InitializeInstrumentCard()
        {
            // The favorite state is read from the service on each call, not from Instrument.
            var instrumentUser = await this._instrumentService.GetInstrumentUserByMarquage(Instrument.Marquage);
            FavoriteIcon = instrumentUser.Favorite ? "md-notifications" : "md-notifications-none";
            FavoriteIconColor = instrumentUser.Favorite ? this._appColorService.GetColor("blueThemeColor") : this._appColorService.GetColor("greyColor");

            InstrumentsUpdate instrumentsUpdate = await this._instrumentService.GetInstrumentUpdateByMarquage(Instrument.Marquage);
            // A null result means no pending update, and both flags stay as they were. E.g. an
            // instrument location "A" with update "B" sets Instrument.Localisation to "B" and
            // LocalisationHasUpdate to true, making the location italic.
            if (instrumentsUpdate != null)
            {
                // Either value may be null (an instrument with no location or user); a null on one
                // side only counts as a difference.
                if (!string.Equals(Instrument.Localisation, instrumentsUpdate.Localisation))
                {
                    Instrument.Localisation = instrumentsUpdate.Localisation;
                    LocalisationHasUpdate = true;
                }
                if (!string.Equals(Instrument.Utilisateur, instrumentsUpdate.Utilisateur))
                {
                    Instrument.Utilisateur = instrumentsUpdate.Utilisateur;
                    UtilisateurHasUpdate = true;
                }
            }
        }

        public async Task EditData(string field = "", string barcode = "")
        {
            // The popup opens prefilled with the instrument's current user and location.
            var modificationDataPopup = new ModificationDataPopup(Instrument.Utilisateur, Instrument.Localisation);
            modificationDataPopup.OnValidate += async (user, localisation) =>
            {
                try
                {
                    // The update record is created before any local change, so a failure here
                    // leaves Instrument and the flags untouched.
                    await this._instrumentService.CreateInstrumentsUpdate(Instrument, localisation, user);

                    // The flags are recomputed only when offline, by comparing the old values with
                    // the entered ones, which is why this must come before the assignments below;
                    // when connected the flags keep their previous values.
                    if (!this._connectivityHelper.IsConnected())
                    {
                        LocalisationHasUpdate = !Instrument.Localisation.Equals(localisation);
                        UtilisateurHasUpdate = !Instrument.Utilisateur.Equals(user);
                    }

                    // On modifie l'instrument courant avec les valeurs saisis pour mettre à jour les % si besoin
                    Instrument.Localisation = localisation;
                    Instrument.Utilisateur = user;

                    // Assigning fields of Instrument raises no change by itself, so the whole
                    // Instrument property is announced for bindings to reread it.
                    OnPropertyChanged("Instrument");
                }
                catch (RefreshTokenInvalidException e)
                {
                    // A refresh-token failure is passed on as is, without a user message.
                    throw e;
                }
                catch (Exception e)
                {
                    // Any other failure gets the update-failure text attached as its user message
                    // before being rethrown.
                    ExceptionHandler.SetUserMessage(e, AppResources.INSTRUMENT_UPDATE_FAILURE);
                    throw e;
                }
            };
            // Pushed without animation; the handler above runs only when the popup raises
            // OnValidate.
            await this._navigation.PushPopupAsync(modificationDataPopup, false);
        }

        public async Task ManageFavoriteInstrument()
        {
            // The icon is set to the state it will have after the toggle. E.g. a current favorite
            // gets "md-notifications-none" and grey, then Favorite becomes false, is saved locally
            // and false is broadcast.
            var instrumentUser = await this._instrumentService.GetInstrumentUserByMarquage(Instrument.Marquage);
            if (instrumentUser.Favorite)
            {
                FavoriteIcon = "md-notifications-none";
                FavoriteIconColor = this._appColorService.GetColor("greyColor");
            }
            else
            {
                FavoriteIcon = "md-notifications";
                FavoriteIconColor = this._appColorService.GetColor("blueThemeColor");
            }
            instrumentUser.Favorite = !instrumentUser.Favorite;
            await this._instrumentService.UpdateLocalInstrumentUser(instrumentUser);
            MessagingCenter.Send<InstrumentCardViewModel, bool>(this, "ChangedFavoriteStatus", instrumentUser.Favorite);
        }

        public async Task ReloadInstrument()
        {

            // Refetches by Marquage with byPassConnectivity set and replaces Instrument through
            // its notifying setter; Localisation, User and the update flags are left as they were.
            this.Instrument = await this._instrumentService.GetInstrumentByMarquage(Instrument.Marquage, ScanService.BarcodeTypeToSearch.Marquage, byPassConnectivity: true);
        }
    }
}
