/*
 * Backs the settings tab. It shows the signed-in user's name, email and initials from the local
 * cache, shows an unread-notification label, and turns taps into navigation, sign-out, profile
 * editing and account deletion. When the tab becomes active it subscribes to unread-count messages
 * and refreshes user data, and when it goes inactive it unsubscribes; a flag keeps the two in
 * step. Sign-out and account deletion first show a confirmation dialog, whose answer returns as a
 * "message" navigation parameter that OnNavigatedTo turns into SignOut or DeleteAccount. Most
 * commands share a CanNavigate guard that is cleared before the work starts and restored in
 * finally.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using Acr.UserDialogs;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.ViewModels;
using FFImageLoading;
using FFImageLoading.Transformations;
using Prism.Navigation;
using Xamarin.Forms;
using ElraLor.Interfaces;
using ElraLor.Common.Utils;
using Xamarin.Essentials;
using ElraLor.Configuration;
using ElraLor.Model;

namespace ElraLor.ViewModels
{
    public class SettingsPageViewModel : TabBaseViewModel
    {
        #region Properties

        IAuthenticationService _authenticationService;
        IConfiguration _configuration;
        IAPIService _apiService;
        /// <summary>
        /// Holds the dialog definitions whose titles OnNavigatedTo compares against to tell which
        /// confirmation has returned.
        /// </summary>
        private DialogMessages _dialogMessages;

        public ICommand SignOutCommand { get; set; }
        public ICommand EditProfileCommand { get; set; }
        public ICommand ChangePasswordCommand { get; set; }
        public ICommand DeleteAccountCommand { get; set; }
        public ICommand NavigateToNotificationsCommand { get; set; }
        public ICommand NavigateToUsersCommand { get; set; }
        public ICommand NavigateToInfoCommand { get; set; }
        public ICommand NavigateToHelpCommand { get; set; }
        public ICommand PrivacyAndTermsCommand { get; set; }

        private string _usersName;
        public string UsersName
        {
            get { return _usersName; }
            set { SetProperty(ref _usersName, value); }
        }

        private string _usersEmail;
        public string UsersEmail
        {
            get { return _usersEmail; }
            set { SetProperty(ref _usersEmail, value); }
        }

        private string _usersInitials;
        public string UsersInitials
        {
            get { return _usersInitials; }
            set { SetProperty(ref _usersInitials, value); }
        }

        /// <summary>
        /// An empty string means no badge text is shown; UpdateNotificationBadgeVisibility sets
        /// this value.
        /// </summary>
        private string _NewNotifications = string.Empty;
        public string NewNotifications
        {
            get { return _NewNotifications; }
            set { SetProperty(ref _NewNotifications, value); }
        }

        /// <summary>
        /// Tracks whether this instance is registered with MessagingCenter, so subscribe and
        /// unsubscribe each take effect only once per activation.
        /// </summary>
        private bool _IsSubscribedToMessages = false;

        #endregion

        #region Constructor

        public SettingsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages, IConfiguration configuration, IAuthenticationService authenticationService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _configuration = configuration;
            _authenticationService = authenticationService;

            SignOutCommand = new Command(ExecuteSignOutCommand);
            EditProfileCommand = new Command(ExecuteEditProfileCommand);
            ChangePasswordCommand = new Command(ExecuteChangePasswordCommand);
            DeleteAccountCommand = new Command(ExecuteDeleteAccountCommand);
            NavigateToNotificationsCommand = new Command(LaunchNotificationsPage);
            NavigateToUsersCommand = new Command(LaunchUsersPage);
            NavigateToInfoCommand = new Command(LaunchInfoPage);
            NavigateToHelpCommand = new Command(LaunchHelpPage);
            PrivacyAndTermsCommand = new Command(LaunchPrivacy);

            // Both handlers run on every IsActiveChanged event; each one checks IsActive itself,
            // so only one of them acts per change.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // The overlay text comes from configuration, while its visibility is read from
            // preferences and defaults to shown when nothing is stored.
            Environment = _configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        #endregion

        /// <summary>
        /// The first letter of a name, or nothing when the name is missing or empty.
        /// </summary>
        private static string FirstLetter(string name) => string.IsNullOrEmpty(name) ? string.Empty : name.Substring(0, 1);

        #region Lifecycle Methods

        private void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (IsActive)
            {
                try
                {
                    //Subscribe to MessageCenter messages (if not already subscribed)
                    SubscribeToMessages();

                    // A missing or unreadable cache entry falls back to an empty User, and Wait
                    // blocks until the cache answers. FirstLetter then turns null names into empty
                    // initials, so "Ann Lee" gives "AL" and an empty User gives "".
                    var user = BlobCache.LocalMachine.GetObject<User>("CurrentUser").Catch(Observable.Return(new User())).Wait();
                    UsersName = user.FullName;
                    UsersEmail = user.EmailAddress;
                    UsersInitials = $"{FirstLetter(user.FirstName)}{FirstLetter(user.LastName)}";
                    // Uses the count last stored in preferences (0 if none), so the label is
                    // correct before any new message arrives.
                    UpdateNotificationBadgeVisibility(new UnreadNotificationCountMessage { UnreadNotifications = Preferences.Get("UnreadNotifications", 0) });
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(HandleIsActiveTrue), typeof(SettingsPageViewModel).ToString()); }
            }
        }

        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            if (!IsActive)
            {
                // Unsubscribing while inactive stops count messages from updating a tab that is
                // not shown.
                UnsubscribeFromMessageCenterMessages();
            }
        }

        private void SubscribeToMessages()
        {
            try
            {
                if (!_IsSubscribedToMessages)
                {
                    // Each message delivers the new count to UpdateNotificationBadgeVisibility.
                    MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this, MessageCenterTypes.UnreadNotificationCountMessage, UpdateNotificationBadgeVisibility);

                    _IsSubscribedToMessages = true;
                }
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(SubscribeToMessages), typeof(SettingsPageViewModel).ToString()); }
        }

        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_IsSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<UnreadNotificationCountMessage>(this, MessageCenterTypes.UnreadNotificationCountMessage);

                    _IsSubscribedToMessages = false;
                }
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(UnsubscribeFromMessageCenterMessages), typeof(SettingsPageViewModel).ToString()); }
        }

        private void UpdateNotificationBadgeVisibility(UnreadNotificationCountMessage sender)
        {
            try
            {
                // Marshalled to the main thread because NewNotifications is bound to the UI and
                // the message may arrive on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A count of 3 gives "3 " followed by the localized label, and a count of zero
                    // or below gives an empty string.
                    NewNotifications = sender.UnreadNotifications > 0 ? $"{sender.UnreadNotifications} {Resx.LanguageResources.NewNotifications}" : string.Empty;
                });
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(UpdateNotificationBadgeVisibility), typeof(SettingsPageViewModel).ToString()); }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            try
            {
                // tint the image on the first load
                var taskParameter = ImageService.Instance?.LoadCompiledResource("temp_circle");

                // Adds the tint before Preload, so the image is cached with the tint already
                // applied.
                taskParameter.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#FFF2F2F6" });
                taskParameter?.Preload();
            }
            catch (Exception ex) { Logger.LogException(ex, "OnNavigatingTo", typeof(SettingsPageViewModel).ToString()); }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("message"))
                {
                    // Handle returning from a modal page
                    var dialogMessage = parameters.GetValue<DialogMessage>("message");
                    // The result is a button identifier. "Button2" confirms both dialogs handled
                    // here, and any other result does nothing.
                    var dialogMessageResult = dialogMessage.Result;

                    // The returning dialog is identified only by its title, so this branch depends
                    // on the sign-out and delete dialogs having different titles.
                    if (dialogMessage.Title == _dialogMessages.SignOut.Title)
                    {
                        if (dialogMessageResult == "Button2")
                        {
                            // Sign Out user
                            SignOut();
                        }
                    }
                    else if (dialogMessage.Title == _dialogMessages.DeleteAccount_Confirmation.Title)
                    {
                        if (dialogMessageResult == "Button2")
                        {

                            // Awaited, unlike SignOut, which only queues work on the main thread
                            // and returns at once.
                            await DeleteAccount();
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SettingsPageViewModel).ToString()); }
        }

        #endregion

        #region Command Callbacks

        private async void ExecuteSignOutCommand(object obj)
        {
            try
            {
                // Only shows the confirmation; the sign-out itself happens when the dialog result
                // comes back through OnNavigatedTo.
                await ShowDialogMessage(_dialogMessages.SignOut, false);
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(ExecuteSignOutCommand), typeof(SettingsPageViewModel).ToString()); }
        }

        public void SignOut()
        {
            try
            {
                // Queues the sign-out on the main thread and returns without waiting. The loading
                // overlay stays up until App.SignOutUser finishes, because it is disposed at the
                // end of the using block.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    using (var loader = _dialogs.Loading(Resx.LanguageResources.SigningOut, null, null, true, MaskType.Gradient))
                    {
                        // Sign the current user out of Azure AD B2C
                        await (Xamarin.Forms.Application.Current as App).SignOutUser();
                    }
                });
            }
            catch (Exception ex) { Logger.LogException(ex, nameof(SignOut), typeof(SettingsPageViewModel).ToString()); }
        }

        public async Task DeleteAccount()
        {
            try
            {
                // The loading overlay is dismissed whenever this block exits, whether the call
                // succeeds, throws or returns an unmatched result.
                using (var loader = _dialogs.Loading(Resx.LanguageResources.Deleting,null,null,true,MaskType.Gradient))
                { 
                 
                    Logger.LogEvent("Calling API delete account for user", nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString());

                    // Call API to delete user's account which involves deleting B2C record and removing them from capa completely
                    var result = await _apiService.DeleteAccount();
                    Logger.LogEvent($"Delete account API result: {result}", nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString());

                    // The API returns an int that is compared against DeleteAccountResult values.
                    // Both success outcomes sign the user out, and a B2C failure is rethrown to
                    // reach the error dialog. Any other value leaves the user signed in and shows
                    // no message.
                    switch (result)
                    {
                        case (int)DeleteAccountResult.Successfull: // success
                        case (int)DeleteAccountResult.DeleteFromDBFailedButB2CRemoved: // success (but couldn't remove from capa)
                            //Sign user out from B2C
                            SignOut();
                            break;
                        case (int)DeleteAccountResult.DeleteFromB2CFailed:// Could not delete B2C record
                            // Thrown so the catch below shows DeleteAccount_Error through
                            // HandleError.
                            throw new Exception("Could not delete B2C record");
                    }
                }
            }
            catch (Exception ex) { HandleError(ex, nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString(), _dialogMessages.DeleteAccount_Error); };
        }


        private async void ExecuteEditProfileCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Invoke the EditProfile 
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    // The status bar is hidden while the profile-editing UI is shown and is
                    // restored in finally, whatever the outcome.
                    var userContext = await _authenticationService.EditProfileAsync();

                    Logger.LogEvent("Calling API to get user details", nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString());

                    // The user profile was just edited or password was reset, so we need to get the users details to update them here (in case they were just editted)
                    var user = await _apiService.GetUserDetails(userContext.AuthenticationResult);

                    if (user != null)
                    {
                        Logger.LogEvent("User details returned from cloud - updating cache", nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString());
                        UsersName = user.FullName;
                        UsersEmail = user.EmailAddress;

                        // Update the stored user object
                        var cachedUser = BlobCache.LocalMachine.GetObject<User>("CurrentUser").Catch(Observable.Return(new User())).Wait();
                        cachedUser.FirstName = user.FirstName;
                        cachedUser.LastName = user.LastName;
                        cachedUser.EmailAddress = user.EmailAddress;
                        // Initials are rebuilt from the fresh names, so an emptied first or last
                        // name gives a single letter or none.
                        UsersInitials = $"{FirstLetter(user.FirstName)}{FirstLetter(user.LastName)}";

                        // Re-cache the object
                        await BlobCache.LocalMachine.InsertObject("CurrentUser", cachedUser);
                    }
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString()); }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteChangePasswordCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Navigate to reset password page
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    // The password reset is handled by the authentication service; nothing here
                    // refreshes user details afterwards.
                    var userContext = await _authenticationService.ResetPasswordAsync();
                }
                catch (Exception ex) { Logger.LogException(ex, "ExecuteChangePasswordCommand", typeof(SettingsPageViewModel).ToString()); }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteDeleteAccountCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    
                    // Without internet access the tap does nothing, not even a message. With
                    // access, the confirmation result is later handled in OnNavigatedTo, which
                    // calls DeleteAccount.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                        
                        //Confirm with user
                        await ShowDialogMessage(_dialogMessages.DeleteAccount_Confirmation, true);
                    }

                }
                catch (Exception ex) { Logger.LogException(ex, nameof(ExecuteDeleteAccountCommand), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }
            }
        }

        private async void LaunchNotificationsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The third NavigateAsync argument opens the page modally, and the page
                    // receives a loadNotifications flag set to true.
                    NavigationParameters param = new NavigationParameters { { "loadNotifications", true } };
                    await NavigationService.NavigateAsync("NotificationsPage", param, true);
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(LaunchNotificationsPage), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }
            }
        }

        private async void LaunchUsersPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Same modal pattern as the notifications page, this time passing a loadUsers
                    // flag.
                    NavigationParameters usersparam = new NavigationParameters { { "loadUsers", true } };
                    await NavigationService.NavigateAsync("UsersPage", usersparam, true);
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(LaunchUsersPage), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }

            }
        }

        private async void LaunchInfoPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // No parameters are passed; the page is opened modally like the other pages
                    // launched from here.
                    await NavigationService.NavigateAsync("InfoPage", null, true);
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(LaunchInfoPage), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }
            }
        }

        private void LaunchHelpPage(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Hands the help address to the system to open. The call is synchronous, so
                    // CanNavigate is restored as soon as it returns.
                    Device.OpenUri(new Uri("https://support.example/faq/"));
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(LaunchHelpPage), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }
            }
        }

        public async void LaunchPrivacy(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Opened modally like the other pages launched from settings. This is the one
                    // public command handler, and it is guarded by the same CanNavigate flag.
                    await NavigationService.NavigateAsync("PrivacyAndTermsPage", null, true);
                }
                catch (Exception ex) { Logger.LogException(ex, nameof(LaunchPrivacy), typeof(SettingsPageViewModel).ToString()); }
                finally { CanNavigate = true; }
            }
        }

        #endregion
    }
}
