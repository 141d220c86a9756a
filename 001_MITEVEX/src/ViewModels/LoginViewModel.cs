using System;
using MITEVEX.Services;
using Acr.UserDialogs;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MITEVEX.Exceptions;
using System.Collections.ObjectModel;
using MITEVEX.Models;

namespace MITEVEX.ViewModels
{
    /// <summary>
    /// Login view model. It keeps a filterable autocomplete list of past logins.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        readonly IAuthenticationService _authenticationService;
        readonly IUserService _userService;
        readonly INavigation _navigation;

        private string _login;
        private string _password;
        /// <summary>
        /// When the page is modal, it closes after a successful login, and LogUser is told this is
        /// not the main login.
        /// </summary>
        public bool _isModal;
        private readonly ICommand _itemTappedCommand;
        private readonly ICommand _textChangedCommand;
        private readonly ICommand _removeItemTapCommand;
        private readonly ICommand _loginTappedCommand;

        private ObservableCollection<string> _fullAutocompleteList = new ObservableCollection<string>();
        private ObservableCollection<string> _autocompleteList = new ObservableCollection<string>();
        private bool _displayAutocompleteList;
        public bool AlreadyConnecting;

        /// <summary>
        /// Command to select a login from the autocomplete list
        /// </summary>
        public ICommand ItemTappedCommand { get { return _itemTappedCommand; } }

        /// <summary>
        /// Command to filter the autocomplete list
        /// </summary>
        public ICommand TextChangedCommand { get { return _textChangedCommand; } }

        /// <summary>
        /// Command to remove an item of the autocomplete list
        /// </summary>
        public ICommand RemoveItemTapCommand { get { return _removeItemTapCommand; } }

        public ICommand LoginTappedCommand { get { return _loginTappedCommand; } }

        public bool DisplayAutocompleteList
        {
            get { return _displayAutocompleteList; }
            set { SetValue(ref _displayAutocompleteList, value); }
        }

        public ObservableCollection<string> AutocompleteList
        {
            get { return _autocompleteList; }
            set { SetValue(ref _autocompleteList, value); }
        }

        public LoginViewModel(IAuthenticationService authenticationService, IUserService userService, INavigation navigation)
        {
            _authenticationService = authenticationService;
            _userService = userService;
            _navigation = navigation;
            _login = null;
            _password = null;
            _itemTappedCommand = new Command(item =>
            {
                _onItemTapped((string) item);
            });
            _textChangedCommand = new Command(keyword =>
            {
                _onTextChangedCommand((string) keyword);
            });
            _removeItemTapCommand = new Command(_removeLoginItem);
            _loginTappedCommand = new Command(_loginButtonTapped);
        }

        /// <summary>
        /// Request for the API to connect the user and close the login page if it is not the main one
        /// </summary>
        public async void _loginButtonTapped()
        {
            // This guard drops repeated taps while a login is running; LoginUser sets the flag and
            // finally clears it.
            if (AlreadyConnecting) { return; }

            try
            {
                UserDialogs.Instance.Loading(AppResources.LOADING_MESSAGE_CONNEXION);
                await LoginUser();
                if (_isModal)
                {
                    await _navigation.PopModalAsync();
                }
            }
            catch (Exception e)
            {
                // Reset password on failure
                ResetPassword();
                AlreadyConnecting = false;
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // The flag is cleared here too, so a failure never leaves login blocked.
                UserDialogs.Instance.Loading().Hide();
                AlreadyConnecting = false;
            }
        }

        /// <summary>
        /// Callback to remove an item from the autocomplete list, from the local database and from the view
        /// </summary>
        /// <param name="item"></param>
        private async void _removeLoginItem(object item)
        {
            string login = (string)item;
            // The login is removed from both lists so it does not come back when the filter
            // resets.
            await _userService.DeleteUserByLogin(login);
            AutocompleteList.Remove(login);
            _fullAutocompleteList.Remove(login);
        }

        /// <summary>
        /// Reset the password
        /// </summary>
        public void ResetPassword()
        {
            // Reinitialize password for the next login attempt
            Password = string.Empty;
        }
        
        /// <summary>
        /// Perform a Login request
        /// </summary>
        /// <returns></returns>
        public async Task LoginUser()
        {
            // The flag is set before awaiting, so a second tap during the request is ignored.
            AlreadyConnecting = true;
            await _authenticationService.LogUser(Login, Password, !_isModal);
        }

        public string Login
        {
            get {
                // A null login becomes an empty string, so bindings and LogUser never get null.
                if (_login == null) { _login = ""; }
                return _login;
            }
            set {
                SetValue(ref _login, value);
            }
        }
        public string Password
        {
            get {
                return _password;
            }
            set {
                SetValue(ref _password, value);
            }
        }

        /// <summary>
        /// Filling the autocomplete list with the login history
        /// </summary>
        /// <returns></returns>
        public async Task InitializeAutocompleteList()
        {
            // Fill the autocomplete list from the database (order by date)
            foreach(User user in await _userService.FillLordatixConnectionList())
            {
                AutocompleteList.Add(user.Login);
            }

            // Backup before we filter with the user input (see OnTextChangedCommand)
            _fullAutocompleteList = _autocompleteList;

            // By default: hide the dropdown
            DisplayAutocompleteList = false;
        }

        /// <summary>
        /// Callback to define the Login value when the suggestion is selected and hide the suggestion list
        /// </summary>
        /// <param name="item"></param>
        private void _onItemTapped(string item)
        {
            // User select an item then define the login input
            Login = item;
            // Remove the view
            DisplayAutocompleteList = false;
        }

        /// <summary>
        /// Filter the autocomplete list with the keyword (user input)
        /// </summary>
        /// <param name="keyword"></param>
        private void _onTextChangedCommand(string keyword)
        {
            // Filter the suggestion by the keyword
            AutocompleteList = new ObservableCollection<string>((_fullAutocompleteList.Where(names => names.ToLower().Contains(keyword.ToLower()))).ToList());
        }
    }
}
