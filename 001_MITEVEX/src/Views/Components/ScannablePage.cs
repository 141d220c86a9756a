/*
 * Abstract page that adds a floating expandable button with three ways to scan (keyboard popup,
 * Bluetooth speedscan and camera), plus a toast that reports the result of a scan. Every scan path
 * ends in ViewModel.CheckAndHandleBarcode, and a picked instrument ends in
 * ViewModel.SelectInstrument. OnAppearing subscribes to the Bluetooth scanner and to two
 * ScanService messages, and OnDisappearing removes them. Camera handlers are attached each time
 * the camera starts and are detached by _onCloseScanner when the scanner closes. ViewModel reads
 * BindingContext, so a ScannableViewModel must be bound before any scan arrives.
 */
using static MITEVEX.Models.Scan;
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Helpers.Abstracts;
using MITEVEX.Events;
using MITEVEX.Exceptions;
using System.Collections.Generic;
using System.ComponentModel;
using MITEVEX.Services;
using MITEVEX.Views.Components.Popups;
using MITEVEX.Models;
using MITEVEX.Extentions.FloatingActionButton;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using MITEVEX.ViewModels.Components;
using Acr.UserDialogs;

namespace MITEVEX.Views.Components
{
    public abstract class ScannablePage : ActionButtonPage
    {
        #region props

        #region fields

        // Floating
        protected ExpandableActionButtonImage _expandableActionButton;
        /// <summary>
        /// Starts hidden and transparent. The "ScanToastMessage" handler fills it in and fades it
        /// in; a tap or the end of that handler's animation fades it out.
        /// </summary>
        protected ScanToast _scanToast;

        // Handlers
        private IScanner.OnDidScanHandler _onDidScanCameraHandler;
        /// <summary>
        /// The handlers are kept in fields because removing an event handler with -= needs the same
        /// delegate instance that was added.
        /// </summary>
        private IScanner.OnInstrumentChoosenHandler _onInstrumentChoosenHandler;
        private OnBarcodeScannedEventHandler _onDidScanQuickScanHandler;

        #endregion

        #endregion

        #region constructor

        protected ScannablePage() : base()
        {
            // Base-page value; ScannablePage_4_buttons raises it to 400 after adding a fourth
            // button.
            _height = 280;

            // Speedscan : chosen instrument
            _scanToast = new ScanToast()
            {
                IsVisible = false,
                Opacity = 0
            };
            // A tap fades the toast out over 200 ms, then sets IsVisible to false so the hidden
            // toast takes no further input.
            _scanToast.OnClick += async () =>
            {
                await _scanToast.FadeTo(0, 200, Easing.BounceOut);
                _scanToast.IsVisible = false;
            };

            _expandableActionButton = new ExpandableActionButtonImage
            {
                AutomationId = "ScannablePage_MainButton",
                ButtonPadding = 0,
                ButtonColor = Color.FromHex("#26c6da"),

                Buttons = new System.Collections.ObjectModel.ObservableCollection<ActionButton>
                {
                    new ActionButton{
                        // The three buttons are keyboard, speedscan and camera. The same start
                        // methods are used by scanFromHome, and each one catches its own errors.
                        AutomationId = "ScannablePage_KeyboardButton",
                        Size = ActionButtonSize.Small,
                        ButtonColor = AppColorService.Get("lightGreyColor"),
                        Command = new Command(async () => { await _startKeyboardScanner(); }),
                        ButtonIcon = "md-keyboard",
                        ButtonIconColor = AppColorService.Get("darkGreyColor"),
                    },
                    new ActionButtonImage{
                        AutomationId = "ScannablePage_SpeedscanButton",
                        Size = ActionButtonSize.Small,
                        Command = new Command(async () => { await _startSpeedscanScanner(); }),
                        ButtonColor = AppColorService.Get("lightGreyColor"),
                        ButtonIcon = "douchette.png"
                    },
                    new ActionButton{
                        AutomationId = "ScannablePage_CameraButton",
                        Size = ActionButtonSize.Small,
                        Command = new Command(_startCameraScanner),
                        ButtonColor = AppColorService.Get("lightGreyColor"),
                        ButtonIcon = "md-camera-alt",
                        ButtonIconColor = AppColorService.Get("darkGreyColor")
                    }
                }
            };
            // The base page places this column where its action button would be.
            _floatingButton = _expandableActionButton;

            // The base page adds MainContent and the button column when MainContent is set; the
            // toast is added here, above them. Setting MainContent a second time adds it again.
            PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
            {
                // Runs only for MainContent changes; other property changes leave the layout
                // alone.
                if (e.PropertyName == MainContentProperty.PropertyName)
                {
                    // The constraint lambda is evaluated again on each layout. With Content 400
                    // wide and 800 high and _widthFloatingElements 80, the toast sits at x 15, y
                    // 800-60-20=720, width 400-40-80=280, height 60.
                    int toastHeight = 60;
                    (Content as RelativeLayout).Children.Add(_scanToast, () => new Rectangle(15,
                                                             Content.Height - toastHeight - 20,
                                                             Content.Width - 40 - _widthFloatingElements, toastHeight));
                }
            };
        }

        #endregion constructor

        #region Event handlers
        /// <summary>
        /// Picks a scanner from outside the page. CAMERA and QUICKSCAN have their own branches, and
        /// any other method, such as MANUAL, opens the keyboard popup.
        /// </summary>
        public async void scanFromHome(ScanMethod scanMethod)
        {
            if (scanMethod.Equals(ScanMethod.CAMERA))
            {
                _startCameraScanner();
            }
            else if (scanMethod.Equals(ScanMethod.QUICKSCAN))
            {
                await _startSpeedscanScanner();
            }
            else
            {
                await _startKeyboardScanner();
            }
        }

        #endregion

        #region lifecycle
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new handler is built on every appearance and stored, so that OnDisappearing
            // removes this exact instance. The scan and marking types it receives are ignored, and
            // the search covers all barcode types.
            _onDidScanQuickScanHandler = (barcode, scanType, marquageType) =>
            {
                _handleCheckAndHandle(barcode, ScanMethod.QUICKSCAN, ScanService.BarcodeTypeToSearch.All);
            };
            App.BluetoothBarcodeScanner.OnBarcodeScanned += _onDidScanQuickScanHandler;

            // The dictionary must hold the keys designation, marquage, model, inventory_status,
            // status and isLost. The Dictionary indexer throws KeyNotFoundException if a key is
            // missing.
            MessagingCenter.Subscribe<ScanService, Dictionary<string, string>>(this, "ScanToastMessage", async (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _scanToast.MainText = args["designation"];
                    _scanToast.SecondaryText = args["marquage"];
                    _scanToast.TernaryText = args["model"];
                    _scanToast.QuaternaryText = args["inventory_status"];
                    // A status of exactly "ok" gives a check icon in the "valid" colour; any other
                    // value gives a warning icon in the "out_of_bound" colour.
                    _scanToast.IconText = (args["status"] == "ok" ? "md-check-circle" : "md-warning");
                    _scanToast.IconColor = (args["status"] == "ok" ? AppColorService.Get("valid") : AppColorService.Get("out_of_bound"));

                    // When isLost is "yes", a question icon in the "lost" colour replaces the
                    // status icon, whatever the status is.
                    if (args["isLost"] == "yes")
                    {
                        _scanToast.IconText = "md-help";
                        _scanToast.IconColor = AppColorService.Get("lost");
                    }
                });

                // The icon's scale is reset to 0 so that the pulse below grows it back from
                // nothing.
                _scanToast.ButtonIconLabel.Scale = 0;
                _scanToast.IsVisible = true;

                if (!_scanToast.ButtonIconLabel.AnimationIsRunning("FadeTo"))
                {
                    await _scanToast.FadeTo(1, 200, Easing.CubicIn);
                }
                // The pulse is skipped if a ScaleTo is already running on the icon. Otherwise it
                // scales 0.99, then 0.85, then 1, over 400 ms in all.
                if (!_scanToast.ButtonIconLabel.AnimationIsRunning("ScaleTo"))
                {
                    await _scanToast.ButtonIconLabel.ScaleTo(0.99, 100, Easing.CubicIn);
                    await _scanToast.ButtonIconLabel.ScaleTo(0.85, 150, Easing.CubicOut);
                    await _scanToast.ButtonIconLabel.ScaleTo(1, 150, Easing.CubicIn);
                }
                // The toast stays for about one second after the pulse, then fades to transparent
                // over 250 ms.
                await System.Threading.Tasks.Task.Delay(1000);
                await _scanToast.FadeTo(0, 250, Easing.CubicOut);
            });
            // On iOS the list popup is shown for every scan method. On other platforms it is shown
            // only when the last scan did not come from the camera; camera picks there arrive
            // through App.scanner.OnInstrumentChoosen, which _startCameraScanner subscribes to.
            MessagingCenter.Subscribe<ScanService, List<Instrument>>(this, "ChooseInstruments", async (sender, args) =>
            {
                if (Device.RuntimePlatform.Equals("iOS") || !sender.lastScanMethod.Equals(ScanMethod.CAMERA))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var popup = new ListPopup(args, async instrument =>
                        {
                            // The instrument picked from the popup goes to the same view model
                            // call that camera picks use.
                            await ViewModel.SelectInstrument(instrument);
                        });
                        await Navigation.PushPopupAsync(popup);
                    });
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handler instance stored in OnAppearing, releases App.QuickscanLocker and
            // drops both message subscriptions, so a page that has left does not react to scans.
            App.BluetoothBarcodeScanner.OnBarcodeScanned -= _onDidScanQuickScanHandler;
            App.QuickscanLocker.unlock();
            MessagingCenter.Unsubscribe<ScanService, Dictionary<string, string>>(this, "ScanToastMessage");
            MessagingCenter.Unsubscribe<ScanService, List<Instrument>>(this, "ChooseInstruments");
        }
        #endregion

        /// <summary>
        /// Uses an "as" cast, so the result is null when BindingContext is unset or of another
        /// type. Every scan path dereferences it.
        /// </summary>
        public ScannableViewModel ViewModel
        {
            get
            {
                return BindingContext as ScannableViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        /// <summary>
        /// Enables or disables the whole expandable button, which includes all of its scan buttons.
        /// </summary>
        public void IsFABEnable(bool isEnable)
        {
            _expandableActionButton.IsEnabled = isEnable;
        }

        #region private

        private void _startCameraScanner()
        {
            try
            {
                App.IsScanning = true;
                _onDidScanCameraHandler = (CameraScannedData scannedData) =>
                {
                    // A QR code searches only models; every other symbology searches all barcode
                    // types.
                    _handleCheckAndHandle(scannedData.Barcode, ScanMethod.CAMERA, (scannedData.Symbology == Scandit.BarcodePicker.Unified.Symbology.Qr ? ScanService.BarcodeTypeToSearch.Model : ScanService.BarcodeTypeToSearch.All));
                };
                _onInstrumentChoosenHandler = (Instrument instrument) =>
                {
                    _handleInstrumentChoosen(instrument);
                };
                // All three handlers are attached before StartScanActivity, so no scan or choice
                // reported right after the start is missed.
                App.scanner.OnDidScan += _onDidScanCameraHandler;
                App.scanner.OnInstrumentChoosen += _onInstrumentChoosenHandler;
                App.scanner.OnCloseScanner += _onCloseScanner;
                App.scanner.StartScanActivity();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        private async System.Threading.Tasks.Task _startKeyboardScanner()
        {
            try
            {
                // A new popup is made on every call. When it closes, it hands over the whole list
                // of entered barcodes.
                var popup = new ScanKeyBoardPopUp();
                popup.OnClosePopup += async (barcodes) =>
                {
                    await _handleOnCloseKeyboardScanPopupPage(barcodes);
                };
                await Navigation.PushPopupAsync(popup);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        private async System.Threading.Tasks.Task _handleOnCloseKeyboardScanPopupPage(List<string> marquages)
        {
            // The loop runs on a worker thread because WaitOne blocks, and blocking the UI thread
            // would freeze the page.
            await System.Threading.Tasks.Task.Run(async () =>
            {
                foreach (var barcode in marquages)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.LOADING_MESSAGE_LOADING);
                    await ViewModel.CheckAndHandleBarcode(barcode, ScanMethod.MANUAL, ScanService.BarcodeTypeToSearch.All);
                    // WaitOne blocks this loop until App.ManualScanLocker is signalled, so each
                    // barcode is handled only after the previous one.
                    App.ManualScanLocker.WaitOne();
                }
                // The one loading dialog is shown for every barcode and hidden once, after the
                // whole list. An empty list only hides it.
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Only runs the view model's Bluetooth toolbar command with a null parameter. Nothing is
        /// awaited, so the method completes synchronously.
        /// </summary>
        private async System.Threading.Tasks.Task _startSpeedscanScanner()
        {
            try
            {
                ViewModel.BluetoothToolbarItemCommand.Execute(null);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// This async void wrapper lets event handlers start a barcode check without awaiting it.
        /// Errors from CheckAndHandleBarcode are passed to ExceptionHandler.
        /// </summary>
        private async void _handleCheckAndHandle(string marquage, ScanMethod scanMethod, ScanService.BarcodeTypeToSearch barcodeType)
        {
            try
            {
                await ViewModel.CheckAndHandleBarcode(marquage, scanMethod, barcodeType);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Called from the camera scanner's OnInstrumentChoosen event.
        /// </summary>
        private async void _handleInstrumentChoosen(Instrument instrument)
        {
            await ViewModel.SelectInstrument(instrument);
        }

        private void _onCloseScanner()
        {
            // Removes itself and the two camera handlers, so the next camera start attaches a
            // fresh set instead of adding to the old one.
            App.scanner.OnCloseScanner -= _onCloseScanner;
            App.scanner.OnDidScan -= _onDidScanCameraHandler;
            App.scanner.OnInstrumentChoosen -= _onInstrumentChoosenHandler;
        }
        #endregion
    }
}
