/*
 * Builds an intervention request from choices already held by the preferences, expedition and
 * basket view models, sends it, and shows which instruments the server accepted and which it
 * rejected. CreateInterventionRequest must run first, since it stores Response.
 * UpdateSuccessfulInstrumentsStatus then reads that response to update the local instruments
 * without errors. The accepted and rejected card lists sit in two sections whose visibility
 * ToggleStackLayout flips.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Models.InterventionRequest;
using MITEVEX.Services;
using MITEVEX.ViewModels.Settings;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.InterventionRequest
{
    public class ResponseViewModel : BaseViewModel
    {
        private InterventionRequestResponse response;
        public InterventionRequestResponse Response
        {
            get => response;
            set => SetValue(ref response, value);
        }
        /// <summary>
        /// Plain auto-property, so changing it raises no change notification.
        /// </summary>
        public bool DisplayPdfIcon { get; set; }

        private IInterventionRequestService _interventionRequestService;
        private IInstrumentService _instrumentService;

        /// <summary>
        /// Public fields read by CreateInterventionRequest and UpdateSuccessfulInstrumentsStatus;
        /// they hold the selections made on the earlier steps.
        /// </summary>
        public PreferencesInterventionViewModel PreferencesInterventionViewModel;
        public ExpeditionViewModel ExpeditionViewModel;
        public BasketViewModel BasketViewModel;

        private ObservableCollection<TwoLinesWithLeftIconCardItem> _successInstrumentCards;

        public ObservableCollection<TwoLinesWithLeftIconCardItem> SuccessInstrumentCards
        {
            get => _successInstrumentCards;
            set => SetValue(ref _successInstrumentCards, value);
        }

        public ICommand ToggleStackLayout { get; set; }
        
        private bool _showStackLayoutValidInstruments;

        public bool ShowStackLayoutValidInstruments
        {
            get => _showStackLayoutValidInstruments;
            set => SetValue(ref _showStackLayoutValidInstruments, value);
        }
        private bool _showStackLayoutFailInstruments;

        public bool ShowStackLayoutFailInstruments
        {
            get => _showStackLayoutFailInstruments;
            set => SetValue(ref _showStackLayoutFailInstruments, value);
        }

        private ObservableCollection<TwoLinesWithLeftIconCardItem> _failInstrumentCards;

        public ObservableCollection<TwoLinesWithLeftIconCardItem> FailInstrumentCards
        {
            get => _failInstrumentCards;
            set => SetValue(ref _failInstrumentCards, value);
        }

        public ResponseViewModel(PreferencesInterventionViewModel preferencesInterventionViewModel,
            ExpeditionViewModel expeditionViewModel, BasketViewModel basketViewModel,
            IInterventionRequestService interventionRequestService,
            IInstrumentService instrumentService)
        {
            PreferencesInterventionViewModel = preferencesInterventionViewModel;
            ExpeditionViewModel = expeditionViewModel;
            BasketViewModel = basketViewModel;
            _interventionRequestService = interventionRequestService;
            _instrumentService = instrumentService;
            SuccessInstrumentCards = new ObservableCollection<TwoLinesWithLeftIconCardItem>();
            FailInstrumentCards = new ObservableCollection<TwoLinesWithLeftIconCardItem>();
            // Both result sections start expanded.
            ShowStackLayoutFailInstruments = true;
            ShowStackLayoutValidInstruments = true;
            // The command parameter is cast to string, so it must be a string such as "VALID" or
            // "FAIL".
            ToggleStackLayout = new Command(stackLayout =>
            {
                _onToggleStackLayout((string) stackLayout);
            });
        }

        /// <summary>
        /// Create intervention request from all the data stored previously in the viewmodels injected as parameter
        /// </summary>
        /// <returns></returns>
        public async Task CreateInterventionRequest()
        {
            // A null supplier name, phone, fax or remark is sent as an empty string, while address
            // and email are sent as they are. The return coordinates reuse the sender's address,
            // email, fax and phone, and the return name is the selected sender's CompleteName.
            InterventionRequestModel model = new InterventionRequestModel()
            {
                ReturnPDFDocument = true,
                SupplierProperties =
                    new InterventionRequestSupplierProperties
                    {
                        InterventionTypeID = PreferencesInterventionViewModel.SelectedType.Id,
                        LocationTypeID = PreferencesInterventionViewModel.ServiceLocationSelected.Id,
                        SupplierType = PreferencesInterventionViewModel.ProvidersTypeSelected.Id,
                        SupplierID = PreferencesInterventionViewModel.Provider.Id,
                        RecipientName = PreferencesInterventionViewModel.PreferencesInterventionRequest
                                            .SupplierName == null
                            ? ""
                            : PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierName,
                        Address = PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierAddress,
                        Phone = PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierPhone == null
                            ? ""
                            : PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierPhone,
                        Fax = PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierFax == null
                            ? ""
                            : PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierFax,
                        Email = PreferencesInterventionViewModel.PreferencesInterventionRequest.SupplierEmail,
                        Remarks = this.ExpeditionViewModel.Remark == null ? "" : this.ExpeditionViewModel.Remark
                    },
                DispatchProperties = new InterventionRequestDispatchProperties()
                {
                    DispatchProjected = "later",
                    DispatchDateProjected = this
                        .ExpeditionViewModel.PlannedExpeditionDate.ToString("yyyy-MM-dd"),
                    Coordinates = new InterventionRequestDispatchPropertiesCoordinates
                    {
                        SenderID = PreferencesInterventionViewModel.SelectedSender.Id,
                        SenderAddress = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderAddress,
                        SenderEmail = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderEmail,
                        SenderFax = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderFax,
                        SenderPhone = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderPhone,
                        ReturnAddress = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderAddress,
                        ReturnEmail = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderEmail,
                        ReturnFax = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderFax,
                        ReturnName = PreferencesInterventionViewModel.SelectedSender.CompleteName,
                        ReturnPhone = PreferencesInterventionViewModel.PreferencesInterventionRequest.SenderPhone,
                        CarrierMode = "",
                        CarrierID = 0
                    }
                }
            };
            // Without a carrier mode the defaults stay: an empty mode and carrier 0. A carrier id
            // is copied only for the "other" mode, so SelectedCarrier must be set in that case.
            if (PreferencesInterventionViewModel.SelectedCarrierMode != null)
            {
                model.DispatchProperties.Coordinates.CarrierMode = PreferencesInterventionViewModel.SelectedCarrierMode.Id;
                if (PreferencesInterventionViewModel.SelectedCarrierMode.Id == "other")
                {
                    model.DispatchProperties.Coordinates.CarrierID = PreferencesInterventionViewModel.SelectedCarrier.Id;
                }
            }

            var plannedExpeditionDate = this.ExpeditionViewModel.PlannedExpeditionDate;
            var now = System.DateTime.Now;
            // Dispatch stays "later" unless the planned expedition falls on today's calendar day,
            // whatever the time of day.
            if (plannedExpeditionDate.Year == now.Year && plannedExpeditionDate.Month == now.Month && plannedExpeditionDate.Day == now.Day)
            {
                model.DispatchProperties.DispatchProjected = "now";
            }

            model.Instruments = new System.Collections.Generic.List<InterventionRequestIntrument>();
            // Each basket card becomes one instrument: its TertiaryField is the marking id, and
            // all instruments share the request's intervention type and the planned return date.
            foreach (CardItemWithTwoActions card in this.BasketViewModel.SelectedInstruments)
            {
                InterventionRequestIntrument instr = new InterventionRequestIntrument()
                {
                    IdMarquage = card.TertiaryField,
                    Mode = "cust",
                    WantedDate = this.ExpeditionViewModel.PlannedReturnDate.ToString("yyyy-MM-dd"),
                    InterventionTypeID = PreferencesInterventionViewModel.SelectedType.Id,
                    Remark = card.Comment,
                };
                model.Instruments.Add(instr);
            }

            InterventionRequestResponse response = await _interventionRequestService.MakeInterventionRequest(model);
            // A null response becomes a CustomException with a user-facing message, and Response
            // keeps its earlier value.
            if (response == null)
                throw new CustomException("unable to create a new intervention request",
                    AppResources.INTERVENTION_REQUEST_ERROR);
            Response = response;
            
            // Accepted instruments are listed first and rejected ones after, each in the
            // response's order. Cards are appended, not replacing earlier ones.
            foreach (var instr in response.Instruments.FindAll(i => i.IsValidate))
            {
                Instrument instrument = await _instrumentService.GetInstrumentByMarquage(instr.InstrumentId, ScanService.BarcodeTypeToSearch.All, true);
                // Accepted cards carry an empty message; rejected cards below carry the server's
                // ErrMessage.
                SuccessInstrumentCards.Add(new TwoLinesWithLeftIconCardItem(instrument.Designation, instrument.Marquage, instrument.ReferenceConstructeur, instrument.Constructeur, instr.IsValidate, ""));
            }
            
            foreach (var instr in response.Instruments.FindAll(i => !i.IsValidate))
            {
                Instrument instrument = await _instrumentService.GetInstrumentByMarquage(instr.InstrumentId, ScanService.BarcodeTypeToSearch.All, true);
                FailInstrumentCards.Add (new TwoLinesWithLeftIconCardItem(instrument.Designation, instrument.Marquage, instrument.ReferenceConstructeur, instrument.Constructeur, instr.IsValidate, instr.ErrMessage));
            }
        }

        /// <summary>
        /// For each request successfully done update its info in the DB
        /// </summary>
        /// <returns></returns>
        public async Task UpdateSuccessfulInstrumentsStatus()
        {
            // Computed once, on the calendar day only, so every updated instrument gets the same
            // decision.
            bool isForToday = (this.ExpeditionViewModel.PlannedExpeditionDate.Date == System.DateTime.Now.Date);
            foreach (var instr in Response.Instruments)
            {
                // The choice here uses ErrorExists, not the IsValidate flag that picked the
                // accepted cards above.
                if (!instr.ErrorExists)
                {
                    var instrument = await _instrumentService.GetInstrumentByMarquage(instr.InstrumentId, ScanService.BarcodeTypeToSearch.All, false);
                    
                    // If planned expedition date is today, set status to Waiting for handling
                    if (isForToday)
                    {
                        instrument.Etat = "En attente de prise en charge";
                    }
                    // Every instrument without an error is marked in progress, whatever the
                    // expedition date.
                    instrument.Encours = true;
                    await _instrumentService.UpdateLocalInstrument(instrument);
                }
            }
        }

        public void _onToggleStackLayout(string stackLayout)
        {
            // Any other string matches no case and changes nothing.
            switch (stackLayout)
            {
                case ("VALID"):
                    this.ShowStackLayoutValidInstruments = !this.ShowStackLayoutValidInstruments;
                    break;
                case ("FAIL"):
                    this.ShowStackLayoutFailInstruments = !this.ShowStackLayoutFailInstruments;
                    break;
            }
        }
    }
}
