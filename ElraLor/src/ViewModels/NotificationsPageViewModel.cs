/*
 * The view model behind a notifications list: it loads notifications through an Akavache
 * cache-then-fetch pipeline under the key "Notifications" and shows them newest first. It lets the
 * user open notifications, mark them read, delete one or several, and answer site invites. Popups
 * and confirmation dialogs report back as navigation parameters to OnNavigatedTo, which dispatches
 * on them and then refreshes the unread count. Each server change is mirrored into the cache by
 * reading the cached list, editing it by Id and writing it back. The inherited CanNavigate flag is
 * cleared while most commands run, and incoming push messages trigger a refresh or are deferred
 * through a flag.
 */
using Akavache;
using ElraLor.Common;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    ///  Notifications page logic.  Extends BaseViewModel to implement read state/deleting and navigation
    /// </summary>
    public class NotificationsPageViewModel : BaseViewModel
    {
        #region Instance Variables

        /// <summary>
        /// Dialog messages
        /// </summary>
        DialogMessages _dialogMessages;

        /// <summary>
        /// Used for fetching, marking read, deleting and invite responses; every call to it in this
        /// class is preceded by a Connectivity.NetworkAccess check.
        /// </summary>
        private IAPIService _apiService;
        /// <summary>
        /// While true, a tap toggles IsSelected instead of opening the notification. It also
        /// decides whether a confirmed single delete goes to DeleteAllSelected or
        /// DeleteNotification, and it defers message-driven refreshes.
        /// </summary>
        private bool _InDeleteMode = false;
        /// <summary>
        /// Prevents a second MessagingCenter subscription when OnNavigatedTo runs again, for
        /// example on return from a popup, and skips Unsubscribe when nothing is subscribed.
        /// </summary>
        private bool _IsSubscribedToMessages = false;
        private bool _IsRefreshing;
        private bool _HasNoNotifications;
        /// <summary>
        /// Often replaced by a new collection instead of being edited in place; the new instance
        /// makes SetProperty raise a change for the whole list, so bound item state such as
        /// IsSelected is read again.
        /// </summary>
        private ObservableCollection<Notification> _Notifications;
        /// <summary>
        /// The notification that popups and dialogs act on when they return to OnNavigatedTo; it is
        /// set on tap or by the options command and cleared on cache load, entering delete mode and
        /// leaving it.
        /// </summary>
        private Notification _SelectedNotification;
        public string _Title = Resx.LanguageResources.Notifications;
        /// <summary>
        /// Label text of the form count + " " + SelectedNotifications; every handler that changes
        /// IsSelected recomputes it from the items.
        /// </summary>
        private string _NotificationsSelected = "0 " + Resx.LanguageResources.SelectedNotifications;
        private string _SelectAllText = Resx.LanguageResources.SelectAll;
        /// <summary>
        /// Set when a pushed notification arrives but a refresh cannot run yet. It is consumed at
        /// the end of OnNavigatedTo or after DeleteAllSelected, and cleared in the finally of every
        /// GetNotifications result.
        /// </summary>
        private bool _RefreshAfterCurrentAction = false;
        public ICommand BackCommand { get; set; }
        public ICommand EnterDeleteModeCommand { get; set; }
        public ICommand NotificationSelectedCommand { get; set; }
        public ICommand RefreshNotificationsCommand { get; set; }
        public ICommand NotificationOptionsCommand { get; set; }
        public ICommand DeleteAllSelectedCommand { get; set; }
        public ICommand SelectAllCommand { get; set; }

        #endregion Instance Variables

        #region Constructors...

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="apiService"></param>
        public NotificationsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
                                                 : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // Setup commands

            BackCommand = new Command(ExecuteBackCommand);
            // None of these commands gets a CanExecute delegate, so any gating happens inside the
            // handlers, mostly through the inherited CanNavigate flag.
            EnterDeleteModeCommand = new Command(ExecuteEnterDeleteModeCommand);
            NotificationSelectedCommand = new Command(ExecuteNotificationSelectedCommand);
            RefreshNotificationsCommand = new Command(ExecuteRefreshNotificationsCommand);
            NotificationOptionsCommand = new Command(ExecuteNotificationOptionsCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);
            SelectAllCommand = new Command(ExecuteSelectAllCommand);
        }
        #endregion Constructors

        #region Navigation Events

        /// <summary>
        /// Drops the MessagingCenter subscription so incoming notifications stop refreshing this
        /// page once it is navigated away from; OnNavigatedTo subscribes again on return.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                UnsubscribeFromMessages();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedFrom), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Get data from cache while loading and waiting for the api
        /// </summary>
        /// <returns></returns>
        private async Task LoadFromCache()
        {
            // The outer try/finally makes sure IsRefreshing is reset even when the inner catch has
            // already logged an error.
            try
            {
                try
                {
                    // Cleared first so that no notification chosen earlier is left for a later
                    // popup result to act on.
                    SelectedNotification = null;

                    // Catch turns any cache read failure, such as a missing key on first run, into
                    // an empty collection. The Notifications property is not filled from this
                    // value; only HasNoNotifications uses it.
                    var notifications = await BlobCache.LocalMachine.GetObject<ObservableCollection<Notification>>("Notifications").Catch(Observable.Return(new ObservableCollection<Notification>()));

                    if (notifications == null)
                        notifications = new ObservableCollection<Notification>();

                    // Gives an early empty-state answer from the cache before the server replies,
                    // e.g. a cached list of 3 gives false and an empty cache gives true;
                    // GetNotifications recomputes it when data arrives.
                    HasNoNotifications = notifications.Count < 1;

                    // We do want to get an up to date copy of notifications itentionally, to prvent caching for the first load of the page each time
                    GetNotifications(true);
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex, nameof(LoadFromCache), typeof(NotificationsPageViewModel).ToString());
                }
            }
            finally
            {
                // GetNotifications only starts an asynchronous pipeline, so this runs before fresh
                // data arrives; that pipeline resets IsRefreshing again in its own finally.
                IsRefreshing = false;
            }
        }
        #endregion Navigation Events

        #region State Management

        /// <summary>
        /// ViewModel properties bound to views
        /// </summary>
        /// 
        public bool InDeleteMode { get => _InDeleteMode; set => SetProperty(ref _InDeleteMode, value); }

        /// <summary>
        /// Busy flag set by the refresh command and cleared whenever a GetNotifications result is
        /// handled or a load finishes.
        /// </summary>
        public bool IsRefreshing { get => _IsRefreshing; set => SetProperty(ref _IsRefreshing, value); }

        /// <summary>
        /// True for an empty list; recomputed after each load, single delete and multi delete.
        /// </summary>
        public bool HasNoNotifications { get => _HasNoNotifications; set => SetProperty(ref _HasNoNotifications, value); }
        public ObservableCollection<Notification> Notifications { get => _Notifications; set => SetProperty(ref _Notifications, value); }

        public Notification SelectedNotification { get => _SelectedNotification; set => SetProperty(ref _SelectedNotification, value); }
        /// <summary>
        /// Set by UpdateMessageCountOnBadge to the unread count followed by NewNotifications when
        /// there are unread items, otherwise to the plain Notifications text.
        /// </summary>
        public string Title { get => _Title; set => SetProperty(ref _Title, value); }
        public string NotificationsSelected { get => _NotificationsSelected; set => SetProperty(ref _NotificationsSelected, value); }
        /// <summary>
        /// Shows DeselectAll only while every item is selected, and SelectAll otherwise.
        /// </summary>
        public string SelectAllText { get => _SelectAllText; set => SetProperty(ref _SelectAllText, value); }

        /// <summary>
        /// Subscribe to messages from MessageCenter
        /// </summary>
        private void SubscribeToMessages()
        {
            try
            {
                if (!_IsSubscribedToMessages)
                {
                    // The instance is the subscriber and
                    // MessageCenterTypes.NotificationReceivedMessage is the key; Unsubscribe must
                    // pass the same pair to remove the registration.
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage, RefreshNotifications);
                    _IsSubscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SubscribeToMessages), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Unsubscribe from messages from MessageCenter
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            try
            {
                if (_IsSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage);
                    _IsSubscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UnsubscribeFromMessages), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Refresh notifications if user in a state to see new notifications
        /// </summary>
        /// <param name="obj"></param>
        private void RefreshNotifications(object obj)
        {
            try
            {
                // Refreshes at once only when the user is not selecting items and no guarded
                // command is running. For example, a message that arrives while a navigation
                // command holds CanNavigate false only sets the flag, and the next OnNavigatedTo
                // does the refresh.
                if(!InDeleteMode && CanNavigate)
                    GetNotifications(true);
                else
                    _RefreshAfterCurrentAction = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(RefreshNotifications), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// OnNavigatedTo - Method that is called when the page that uses this ViewModel is navigated to.
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The base handler runs first, before any parameter handling.
            base.OnNavigatedTo(parameters);
            try
            {
                // Safe to call on every arrival because of the _IsSubscribedToMessages guard.
                SubscribeToMessages();
                // Captured before the handlers below can change delete mode, so the deferred
                // refresh at the end depends on the mode the page had when navigation returned.
                bool wasInDeleteMode = InDeleteMode;

                // The result of the options dialog opened by ExecuteNotificationOptionsCommand,
                // applied to SelectedNotification. Delete only asks for confirmation; the actual
                // deletion happens when the confirmation dialog returns with a "message"
                // parameter.
                if (parameters.ContainsKey("notificationContextResult"))
                {
                    NotificationContextResultCodes contextResult = parameters.GetValue<NotificationContextResultCodes>("notificationContextResult");
                    switch (contextResult)
                    {
                        case NotificationContextResultCodes.Open:
                            await OpenNotification();
                            break;
                        case NotificationContextResultCodes.MarkAsRead:
                            await MarkNotificationRead();
                            break;
                        case NotificationContextResultCodes.Delete:
                            ShowConfirmationDialog();
                            break;
                        default:
                            break;
                    }
                }

                // The result of a notification popup. Delete again only asks for confirmation,
                // while invite answers are sent at once, with true meaning accept.
                if (parameters.ContainsKey("notificationPopupResult"))
                {
                    NotificationPopupResult contextResult = parameters.GetValue<NotificationPopupResult>("notificationPopupResult");
                    switch (contextResult)
                    {
                        case NotificationPopupResult.Delete:
                            ShowConfirmationDialog();
                            break;
                        case NotificationPopupResult.RejectInvite:
                            await RespondToInvite(false);
                            break;
                        case NotificationPopupResult.AcceptInvite:
                            await RespondToInvite(true);
                            break;
                        default:
                            break;
                    }
                }

                // user feedback message (there may be a 2nd message as well)
                if (parameters.ContainsKey("message"))
                {
                    // Dialog results are recognised by comparing Title with resource strings, and
                    // a Result of "Button1" is treated as cancel. Changing a dialog's title or
                    // button order therefore changes which branch runs.
                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    string dialogMessageResult = dialogMessage.Result;

                    // A single-delete confirmation deletes the whole selection in delete mode, and
                    // otherwise deletes SelectedNotification alone.
                    if (dialogMessage.Title == Resx.LanguageResources.DeleteNotification)
                    {
                        // ignore if cancelled
                        if (dialogMessageResult != "Button1")
                        {
                            if (this.InDeleteMode)
                            {
                                DeleteAllSelected();
                            }
                            else
                            {
                                await DeleteNotification();
                            }
                        }
                    }
                    else if (dialogMessage.Title == Resx.LanguageResources.DeleteNotifications)
                    {
                        // ignore if cancelled
                        if (dialogMessageResult != "Button1")
                            DeleteAllSelected();
                    }
                    else if (dialogMessage.Title == Resx.LanguageResources.SiteAccess)
                    {
                        // ignore if cancelled or refused
                        if (dialogMessageResult != "Button1")
                            Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview());
                    }

                }

                // A true "loadNotifications" value triggers the cache read and a forced fetch; an
                // absent or false value leaves the current list as it is.
                if (parameters.ContainsKey("loadNotifications"))
                {
                    if (parameters.GetValue<bool>("loadNotifications"))
                    {
                        await LoadFromCache();
                    }
                }

                // Recounts unread items after every return, since the handlers above may have
                // marked items read or removed them.
                UpdateMessageCountOnBadge();

                // A push message that arrived while the page was busy is applied now, unless the
                // page returned in delete mode, where a reload would replace the list the user is
                // selecting from.
                if (_RefreshAfterCurrentAction && !wasInDeleteMode)
                {
                    GetNotifications(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(NotificationsPageViewModel).ToString());
            }           
        }

        /// <summary>
        /// Send the user's response to a site invite to the api
        /// </summary>
        /// <returns></returns>
        private async Task RespondToInvite(bool inviteResponse)
        {
            try
            {
                // Falls back to a new User when the cached current user cannot be read, so the
                // request is still built.
                var user = await BlobCache.LocalMachine.GetObject<User>("CurrentUser").Catch(Observable.Return(new User()));

                // SiteId comes from SelectedNotification, so this relies on the popup having been
                // opened for a selected notification; a null one ends up in the catch and
                // HandleError.
                var inviteResponseModel = new DirectSiteInvitationResponse { SiteId = this.SelectedNotification.SiteId, SecondaryUserId = user.Id, InvitationAccepted = inviteResponse };

                // When offline, nothing is sent and no message is shown; the notification stays as
                // it was.
                if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The loading indicator is disposed when the using block ends, whether the API
                    // call returns or throws.
                    using(var progress = _dialogs.Loading(Resx.LanguageResources.Saving))
                    {
                        Logger.LogEvent("Calling API to send invite response", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                        int response = await _apiService.RespondToSiteInvite(inviteResponseModel);

                        // The API result is compared with SiteInviteResponses as ints. Success,
                        // InviteNotFound and Redundant all remove the notification, with Success
                        // showing the access dialog only for an accept and InviteNotFound showing
                        // a message first. Any other code keeps the notification, marks it read
                        // and reports the failure.
                        switch (response)
                        {
                            case (int)SiteInviteResponses.Success:
                                Logger.LogEvent("API updated - response sent", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                if (inviteResponse)
                                    ShowSiteAccessDialog();

                                await DeleteNotification();

                                break;
                            case (int)SiteInviteResponses.InviteNotFound:
                                Logger.LogEvent("Invite not found - no loger exists", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                await ShowDialogMessage(_dialogMessages.InviteNoLongerExists, true);
                                await DeleteNotification();
                                break;
                            case (int)SiteInviteResponses.Redundant:
                                Logger.LogEvent("User already has access", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                await DeleteNotification();
                                break;
                            default:
                                Logger.LogEvent("Could not send invite response.  API returned: " + response, "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                // The failed invite stays in the list but stops counting as
                                // unread.
                                await MarkNotificationRead();
                                await ShowDialogMessage(_dialogMessages.CouldNotSendInviteResponse, true);
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                HandleError(ex, "RespondToInvite", typeof(AddScheduleViewModel).ToString(), _dialogMessages.CouldNotSendInviteResponse);
            }
        }

        /// <summary>
        /// Load the notifications from the API into the notifications collection.  If there's an exception, let the global exception handler deal with it
        /// </summary>
        /// <returns></returns>
        private void GetNotifications(bool force = false)
        {
            // GetAndFetchLatest can call the subscriber twice: once with the cached value if there
            // is one, then with the server result when the predicate allows a fetch, which it also
            // stores under the same key. The predicate gets the time the cache entry was written;
            // force always fetches, otherwise an entry written 25 hours ago is refetched and one
            // written 2 hours ago is not. The method returns at once, and errors such as
            // NoInternetException go to HandleError.
            BlobCache.LocalMachine.GetAndFetchLatest(
                "Notifications",
                async () => await this.GetNotificationsFromServer(),
                offset =>
                {
                    TimeSpan elapsed = DateTimeOffset.Now - offset;
                    return force == true || elapsed > new TimeSpan(hours: 24, minutes: 0, seconds: 0);
                }).Subscribe(notifications => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Each emission replaces the bound list on the main thread, so a cached
                        // list shown first is overwritten when the server list arrives.
                        HasNoNotifications = notifications == null || notifications.Count < 1;

                        // Items are ordered by CreatedOn descending, e.g. items created on Monday
                        // and Wednesday are listed Wednesday first.
                        if (notifications == null)
                            Notifications = new ObservableCollection<Notification>();
                        else
                            Notifications = new ObservableCollection<Notification>(notifications.OrderByDescending(item => item.CreatedOn).ToList());

                        // The selection label restarts at zero for each newly loaded list.
                        NotificationsSelected = "0 " + Resx.LanguageResources.SelectedNotifications;
                        HasNoNotifications = notifications == null || notifications.Count < 1;

                        UpdateMessageCountOnBadge();
                    }
                    finally
                    {
                        // Clears the deferred-refresh flag whenever any result is handled,
                        // including the cached one.
                        _RefreshAfterCurrentAction = false;
                        IsRefreshing = false;

                    }

                }), err => HandleError(err, nameof(GetNotifications), typeof(NotificationsPageViewModel).ToString()));
        }
        /// <summary>
        /// Throws NoInternetException when offline; inside GetNotifications this surfaces through
        /// the error callback instead of as a direct exception.
        /// </summary>
        public async Task<List<Notification>> GetNotificationsFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get notifications", "GetNotificationsFromServer", typeof(NotificationsPageViewModel).ToString());
            return await _apiService.GetNotifications();
        }

        /// <summary>
        /// Mark notification as read in cloud and cache
        /// </summary>
        /// <returns></returns>
        public async Task MarkNotificationRead()
        {
            try
            {
                // The in-memory item is flagged read before the connectivity check, so the list
                // shows it as read even when offline, while the server and cache are updated only
                // when online.
                if (SelectedNotification != null)
                {
                    SelectedNotification.IsRead = true;

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Update cloud
                        Logger.LogEvent("Calling API mark notification as read", "MarkNotificationRead", typeof(NotificationsPageViewModel).ToString());
                        await _apiService.MarkNotificationRead(SelectedNotification.Id);
                        Logger.LogEvent("Notification marked as read in cloud - updating cache", "GetNotificationsFromServer", typeof(NotificationsPageViewModel).ToString());

                        // Update cache

                        var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));

                        // The cached list is deserialized into separate objects, so the entry is
                        // found by Id rather than by reference.
                        var notification = notifications.FirstOrDefault(x => x.Id == SelectedNotification.Id);

                        if (notification != null)
                            notification.IsRead = true;
                        // The list is written back even when no entry matched, keeping the cache
                        // as it was read.
                        await BlobCache.LocalMachine.InsertObject("Notifications", notifications);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(MarkNotificationRead), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Command to navigate to the previous page on the navigation stack.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteBackCommand(object obj)
        {
            // Clearing CanNavigate makes the other guarded commands ignore taps until the finally
            // restores it.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // In delete mode Back leaves delete mode instead of navigating: every
                    // IsSelected is cleared, the list is rebuilt so the view re-reads it, and the
                    // label drops to 0.
                    if (InDeleteMode)
                    {
                        InDeleteMode = false;
                        // The Select lambda changes each item as a side effect, and ToList forces
                        // it to run over every item before the new collection is built.
                        Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList());
                        NotificationsSelected = string.Format("{0} {1}", Notifications.Count(h => h.IsSelected == true), Resx.LanguageResources.SelectedNotifications);
                        SelectedNotification = null;
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to switch the page into delete mode.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteEnterDeleteModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The state change is queued to the main thread, so the finally below restores
                    // CanNavigate as soon as the work is queued, not after it runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Don't show notification context pop up
                        SelectedNotification = null;

                        // Toggle Delete Mode 
                        InDeleteMode = true;

                        // A new collection over the same items makes the bound list refresh so the
                        // items are shown in delete mode.
                        Notifications = new ObservableCollection<Notification>(Notifications);

                        NotificationsSelected = string.Format("{0} {1}", Notifications.Count(h => h.IsSelected == true), Resx.LanguageResources.SelectedNotifications);
                        // toggle select all
                        SelectAllText = Resx.LanguageResources.SelectAll;
                    });
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to open a notification in another page.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteNotificationSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // In delete mode a tap flips IsSelected and recomputes the label and toggle
                    // text; e.g. selecting the third of 3 items gives "3 " + SelectedNotifications
                    // and DeselectAll.
                    if (InDeleteMode)
                    {
                        // The command parameter is the tapped item; a parameter that is not a
                        // Notification ends in the catch, which logs it.
                        Notification notification = obj as Notification;

                        if (!notification.IsSelected)
                        {
                            notification.IsSelected = true;
                        }
                        else
                        {
                            notification.IsSelected = false;
                        }
                        int selectedCount = Notifications.Count(c => c.IsSelected == true);
                        SelectAllText = selectedCount == Notifications.Count ? Resx.LanguageResources.DeselectAll : Resx.LanguageResources.SelectAll;
                        NotificationsSelected = string.Format("{0} {1}", selectedCount, Resx.LanguageResources.SelectedNotifications);
                    }
                    else
                    {
                        // Outside delete mode the tapped item becomes the current one and opens in
                        // the notification dialog.
                        SelectedNotification = obj as Notification;

                        await OpenNotification();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNotificationSelectedCommand), typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Does nothing when no notification is selected; otherwise it opens the DialogNotification
        /// page with the notification.
        /// </summary>
        private async Task OpenNotification()
        {
            if (SelectedNotification != null)
            {
                // mark as read if required
                if (!SelectedNotification.IsRead)
                {
                    // Started without awaiting, so navigation does not wait for the server round
                    // trip; MarkNotificationRead handles its own errors.
                    var t = MarkNotificationRead();
                }

                // Just opening a notification - doesn't require a user action
                NavigationParameters param = new NavigationParameters();
                // Passed to DialogNotification under the key "notification".
                param.Add("notification", SelectedNotification);
                await NavigationService.NavigateAsync("DialogNotification", param);
            }
        }

        /// <summary>
        /// Command to call the API and delete a notification in the cloud and in the users phone
        /// </summary>
        /// <returns></returns>
        private async Task DeleteNotification()
        {
            try
            {
                // Offline or with no selection nothing changes, so the item stays in the list.
                if (SelectedNotification != null)
                {
                    if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Removed from the visible list before the API call, so the list updates
                        // before the server answers.
                        Notifications.Remove(SelectedNotification);
                        HasNoNotifications = Notifications.Count < 1;

                        // delete the notification
                        Logger.LogEvent("Calling API to delete notification", "DeleteNotification", typeof(NotificationsPageViewModel).ToString());
                        await _apiService.DeleteNotification(SelectedNotification.Id);
                        Logger.LogEvent("Notification deleted in cloud - updating cache", "DeleteNotification", typeof(NotificationsPageViewModel).ToString());

                        var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));

                        // The cached copy is filtered by Id, since its objects are separate from
                        // the bound ones.
                        notifications = notifications.Where(x => x.Id != SelectedNotification.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Notifications", notifications);

                        // Reads the cache back right after writing it; the result is not used
                        // further here.
                        var notificationsSubject2 = BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                        var notifications2 = await notificationsSubject2;

                        // Recounts unread items after the removal so the title and app badge match
                        // the shorter list.
                        UpdateMessageCountOnBadge();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteNotification), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Update the necessary label and app shell badge
        /// </summary>
        private void UpdateMessageCountOnBadge()
        {
            try
            {
                // Counts unread items, e.g. 5 items with 2 unread give the title "2 " +
                // NewNotifications and a badge of 2. A null list counts as 0 and shows the plain
                // title. App.Current is cast to App to pass the count on, and any exception is
                // logged.
                int unreadNotificationCount = Notifications != null ? Notifications.Count(x => x.IsRead == false) : 0;
                Title = unreadNotificationCount > 0 ? string.Format("{0} {1}", unreadNotificationCount, Resx.LanguageResources.NewNotifications) : Resx.LanguageResources.Notifications;
                ((App)App.Current).UpdateUnreadNotificationBadges(unreadNotificationCount);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateMessageCountOnBadge), typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Command to call the API to refresh the notifications.
        /// </summary>
        /// <param name="obj"></param>
        public void ExecuteRefreshNotificationsCommand(object obj)
        {
            try
            {
                // GetNotifications only sets up the subscription and returns, so the finally below
                // runs before data arrives; the subscriber resets IsRefreshing again when the
                // result comes in.
                IsRefreshing = true;
                GetNotifications(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshNotificationsCommand), typeof(NotificationsPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Show the current notification options popup
        /// </summary>
        /// <param name="obj"></param>
        public async void ExecuteNotificationOptionsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Stored so that the options dialog's result, returned to OnNavigatedTo, acts
                    // on this notification.
                    SelectedNotification = obj as Notification;

                    NavigationParameters param = new NavigationParameters();
                    // The current read state is passed to the options dialog under "alreadyRead".
                    param.Add("alreadyRead", SelectedNotification.IsRead);
                    
                    await NavigationService.NavigateAsync("DialogNotificationOptions", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNotificationOptionsCommand), typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Toggle the selection of all notifications
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteSelectAllCommand(object obj)
        {
            try
            {
                // If every item is already selected, all are deselected; otherwise all are
                // selected. For example, 2 of 5 selected gives 5 selected and DeselectAll, while
                // an empty list matches 0 == 0 and takes the deselect branch.
                int selectedCount = Notifications.Count(c => c.IsSelected == true);
                if (selectedCount == Notifications.Count)
                {
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList());
                    SelectAllText = Resx.LanguageResources.SelectAll;
                }
                else
                {
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = true; return c; }).ToList());
                    SelectAllText = Resx.LanguageResources.DeselectAll;
                }
                NotificationsSelected = string.Format("{0} {1}", Notifications.Count(h => h.IsSelected == true), Resx.LanguageResources.SelectedNotifications);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteSelectAllCommand), typeof(NotificationsPageViewModel).ToString());
            }
            finally
            {
                // Restores CanNavigate even though this handler does not clear it.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Command to ask for confirmation before deleting all selected notifications
        /// </summary>
        /// <returns></returns>
        private async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            try
            {
                // With nothing selected the user gets an information message; otherwise a
                // confirmation, whose result reaches DeleteAllSelected through OnNavigatedTo.
                bool notificationsHaveBeenSelected = Notifications.Count(x => x.IsSelected == true) > 0;
                if (notificationsHaveBeenSelected)
                {
                    ShowConfirmationDialog();
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.Notifications_NothingSelectedToDelete, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteDeleteAllSelectedCommand), typeof(NotificationsPageViewModel).ToString());
             }
        }

        /// <summary>
        /// Command to call the API to delete multiple notifications in one call
        /// </summary>
        /// <returns></returns>
        private async void DeleteAllSelected()
        {
            try
            {
                // When offline the method does nothing, and the items stay selected and in the
                // list.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (Notifications != null)
                    {
                        // A snapshot list is taken so that the removals below do not change the
                        // sequence being iterated.
                        var selectedNotifications = Notifications.Where(x => x.IsSelected == true).ToList();
                        if (selectedNotifications.Count > 0)
                        {
                            // Ids are captured before removal for both the API request and the
                            // cache clean-up.
                            var selectedNotificationIds = selectedNotifications.Select(x => x.Id).ToList();

                            foreach (var notification in selectedNotifications)
                            {
                                Notifications.Remove(notification);
                            }
                            NotificationsSelected = "0 " + Resx.LanguageResources.SelectedNotifications;
                            InDeleteMode = false;
                            HasNoNotifications = Notifications == null || Notifications.Count < 1;
                            // A new collection instance refreshes the bound view after the
                            // removals and the exit from delete mode.
                            Notifications = new ObservableCollection<Notification>(Notifications);

                            // Recounts unread items from the trimmed list before the server call
                            // is made.
                            UpdateMessageCountOnBadge();

                            Logger.LogEvent("Calling API to delete multiple notifications", "DeleteAllSelected", typeof(NotificationsPageViewModel).ToString());
                            await _apiService.DeleteMultipleNotifications(selectedNotificationIds);
                            Logger.LogEvent("Notifications deleted in cloud - updating cache", "DeleteAllSelected", typeof(NotificationsPageViewModel).ToString());


                            // The cached list is trimmed by the same Ids, so the next cache-first
                            // load does not show the deleted items.
                            var allNotifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                            allNotifications.RemoveAll(x => selectedNotificationIds.Contains(x.Id));
                            await BlobCache.LocalMachine.InsertObject("Notifications", allNotifications);
                            // A push message that arrived during selection is applied once the
                            // delete has finished.
                            if (_RefreshAfterCurrentAction)
                            {
                                GetNotifications(true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(ExecuteDeleteAllSelectedCommand), typeof(NotificationsPageViewModel).ToString());
             }
            finally
            {
                // Restores CanNavigate even on error.
                CanNavigate = true;
            }

        }

        /// <summary>
        /// Shows a confirmation dialog of notification deletion from its context menu
        /// </summary>
        private async void ShowConfirmationDialog()
        {
            try
            {
                // More than one selected item shows the multi-delete text; one or none shows the
                // single text. For example, outside delete mode nothing is selected, so the single
                // confirmation is used for SelectedNotification.
                List<Notification> selectedNotifications = Notifications.Where(x => x.IsSelected == true).ToList();

                if (selectedNotifications.Count > 1)
                {
                    await ShowDialogMessage(_dialogMessages.DeleteNotification_Multi_Confirmation, false);
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.DeleteNotification_Single_Confirmation, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ShowConfirmationDialog), typeof(NotificationsPageViewModel).ToString());
             }
        }

        /// <summary>
        /// Shows a dialog telling the user that site access has been granted
        /// </summary>
        private async void ShowSiteAccessDialog()
        {
            try
            {
                // Shows the access-granted dialog; its result returns to OnNavigatedTo, where a
                // SiteAccess title with any Result other than "Button1" navigates back on the main
                // thread.
                await ShowDialogMessage(_dialogMessages.SiteAccess_Granted, false);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ShowSiteAccessDialog), typeof(NotificationsPageViewModel).ToString());
             }
        }

        /// <summary>
        /// On app resume the list is fetched again with force, so the 24-hour cache window does not
        /// apply.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            try
            {
                GetNotifications(true);
            }
            catch(Exception ex)
            {
                HandleError(ex, nameof(OnResume), typeof(NotificationsPageViewModel).ToString());
            }
        }
        #endregion State Management

    }
}
