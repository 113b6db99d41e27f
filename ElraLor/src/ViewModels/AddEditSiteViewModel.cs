/*
 * Backs a page that either creates a new site or edits an existing one, keeping a single
 * DirectSite that the form binds to and that the API and cache receive. OnNavigatingTo picks the
 * mode from the incoming parameters. OnNavigatedTo then shows the first-visit info cards, applies
 * timezone picker results and acts on the buttons pressed in dialogs this page opened. The Next
 * command checks the name against the cached site list and asks for location permission, retrying
 * the coordinate fetch, before it calls the create or update API and rewrites the cached list
 * under CacheKeys.Sites. The inherited CanNavigate flag is shared by every handler as a guard
 * against starting a second navigation while one is running.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using ElraLor.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TimeZoneConverter;
using Xamarin.Essentials;
using Xamarin.Forms;
using Constants = ElraLor.Common.Constants.Constants;
using Prism.Plugin.Popups;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPicker.XForms;
using ElraLor.Views;
using Acr.UserDialogs;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Every command and navigation callback reads or writes the same SiteDetails instance, so
    /// values set by the picker or the timezone lookup are what the create or update request sends.
    /// </summary>
    public class AddEditSiteViewModel : BaseViewModel
    {
        #region Instance Variables

        /// <summary>
        /// The Title of each of these messages is compared with the Title of a returned dialog in
        /// OnNavigatedTo, so every dialog used here needs a distinct title or more than one branch
        /// would run.
        /// </summary>
        private DialogMessages _dialogMessages;
        private IAPIService _apiService;

        #endregion

        #region Commands

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }
        public ICommand MoreFieldsCommand { get; set; }
        public ICommand ShowInfocardsCommand { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Starts as an empty site so create mode has an object to bind to; edit mode replaces it
        /// with the site passed in.
        /// </summary>
        DirectSite _SiteDetails = new DirectSite();
        public DirectSite SiteDetails
        {
            get
            {
                return _SiteDetails;
            }

            set => SetProperty(ref _SiteDetails, value);
        }

        /// <summary>
        /// Set true only when a timezone is actually resolved from the picker, the cached list or
        /// the device zone; the GMT fallback leaves it unchanged.
        /// </summary>
        bool _IsTimezoneSelected;
        public bool IsTimezoneSelected
        {
            get
            {
                return _IsTimezoneSelected;
            }
            set => SetProperty(ref _IsTimezoneSelected, value);
        }

        bool _IsEditMode;
        public bool IsEditMode
        {
            get
            {
                return _IsEditMode;
            }
            set => SetProperty(ref _IsEditMode, value);
        }

        /// <summary>
        /// Starts with the create label and is switched to the save-changes label when edit mode is
        /// detected.
        /// </summary>
        string _NextButtonText = LanguageResources.CreateSite;
        public string NextButtonText
        {
            get
            {
                return _NextButtonText;
            }
            set => SetProperty(ref _NextButtonText, value);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Each handler is async void, so each one catches and logs its own exceptions; nothing
        /// propagates to the command.
        /// </summary>
        public AddEditSiteViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
        }

        #endregion

        #region Navigation Methods

        /// <summary>
        /// Runs before OnNavigatedTo, which relies on IsEditMode being set here to decide whether
        /// to show the info cards.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                // The preference key is per user and defaults to true, meaning the cards have not
                // been shown yet; CanNavigate stays false so taps cannot start navigation before
                // OnNavigatedTo opens them.
                if (Preferences.Get($"ShowSiteInfoCards{App.CurrentUserId}", true))
                {
                    CanNavigate = false;
                }
                else
                {
                    CanNavigate = true;
                }

                // The presence of the "site" key alone selects edit mode; the passed object
                // becomes SiteDetails, so form edits change that object.
                if (parameters.ContainsKey("site"))
                {
                    //Editing Site Details
                    IsEditMode = true;
                    SiteDetails = parameters.GetValue<DirectSite>("site");
                    NextButtonText = LanguageResources.SaveChanges;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), this.GetType().ToString());
            }

        }

        /// <summary>
        /// Called on first arrival and again on return from the picker, info card and dialog pages,
        /// so each block checks for its own parameter key. The finally block always re-enables
        /// CanNavigate.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {

                // Info cards open automatically only in create mode and only once per user.
                if (!IsEditMode && Preferences.Get($"ShowSiteInfoCards{App.CurrentUserId}", true))
                {
                    var param = new NavigationParameters();
                    param.Add("cardsList", InfoCardLists.AddSiteInfoCards);

                    await NavigationService.NavigateAsync($"InfoCardPage", param);

                    // The flag is cleared only after NavigateAsync returns; if navigation throws,
                    // the outer catch skips this line and the cards are shown again on the next
                    // visit.
                    Preferences.Set($"ShowSiteInfoCards{App.CurrentUserId}", false);
                }

                if (parameters.ContainsKey("loadFromCache"))
                {
                    // A "loadFromCache" key holding false does nothing.
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        LoadFromCache();
                    }
                }

                // The picker page returns "pickerType" and "selectedPickerItem"; only the Timezone
                // type is handled, and its ExtraInfo holds the Windows zone name.
                if (parameters.ContainsKey("pickerType"))
                {
                    PickerType pickerType = parameters.GetValue<PickerType>("pickerType");
                    ListItem itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");


                    switch (pickerType)
                    {
                        case PickerType.Timezone:
                            SiteDetails.Timezone = itemSelected.DisplayName;                   
                            SiteDetails.TimeZoneName = itemSelected.ExtraInfo;
                            // Convert.ToInt32 throws on a non-numeric Id, which the outer catch
                            // logs, leaving DisplayName and the zone name already assigned.
                            SiteDetails.TimeZoneId = Convert.ToInt32(itemSelected.Id);
                            IsTimezoneSelected = true;
                            break;
                    }
                }

                // A returned dialog carries its Title, used to identify which dialog it was, and
                // its Result, the name of the button pressed ("Button1" or "Button2").
                if (parameters.ContainsKey("message"))
                {
                    CanNavigate = false;

                    //Location dialogs
                    var dialogMessage = parameters.GetValue<DialogMessage>("message");

                    var dialogMessageResult = dialogMessage.Result;

                    //Enable Global and App location services
                    if (dialogMessage.Title == _dialogMessages.AddSite_EnableLocationServices.Title)
                    {
                        // This dialog is shown when location permission reports Disabled, so
                        // Button1 saves without trying to fetch coordinates again.
                        switch (dialogMessage.Result)
                        {
                            // Enable Location Services
                            case "Button1":
                                //Hide the keyboard
                                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                                using (_dialogs.Loading(ElraLor.Resx.LanguageResources.Saving))
                                {

                                    if (!IsEditMode)
                                    {
                                        await ProceedSiteRegistration();
                                    }
                                    else
                                    {
                                        await RenameSite();
                                    }
                                }
                                break;

                            // Settings button
                            case "Button2":
                                //iOS and other platforms
                                if (Device.RuntimePlatform != "Android")
                                {
                                    CrossPermissions.Current.OpenAppSettings();
                                }
                                //Android
                                else
                                {
                                    var globalLocationServicesEnabled = DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled();

                                    if (!globalLocationServicesEnabled)
                                    {
                                        DependencyService.Get<ILocationService>().EnableLocationService();
                                    }
                                    else
                                    {
                                        CrossPermissions.Current.OpenAppSettings();
                                    }
                                }
                                break;
                        }
                    }

                    //Unable to get device coordinates
                    if (dialogMessage.Title == _dialogMessages.AddSite_UnableToGetLocation.Title)
                    {

                        // Only the skip button acts here: the site is saved without coordinates;
                        // any other result leaves the user on the page.
                        switch (dialogMessage.Result)
                        {
                            // Skip
                            case "Button2":

                                using (_dialogs.Loading(ElraLor.Resx.LanguageResources.Saving))
                                {
                                    if (!IsEditMode)
                                    {
                                        await ProceedSiteRegistration();
                                    }
                                    else
                                    {
                                        await RenameSite();
                                    }
                                }
                                break;
                        }
                    }


                    //Cancel add process
                    if(dialogMessage.Title == _dialogMessages.AddSite_ConfirmCancelAddProcess.Title ||  dialogMessage.Title == _dialogMessages.ConfirmCancel.Title)
                    {

                        // Button2 leaves the page; CanNavigate is held false during GoBackAsync
                        // and reset even if it throws. Button1 keeps the user on the page.
                        switch (dialogMessage.Result)
                        {
                            // No
                            case "Button2":

                                CanNavigate = false;

                                try
                                {
                                    await NavigationService.GoBackAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                                break;

                            // OK button
                            case "Button1":
                                break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A site with no TimeZoneId passes 0, which makes GetTimezones pick the device's own zone.
        /// </summary>
        void LoadFromCache()
        {
            try
            {

                    GetTimezones(SiteDetails.TimeZoneId ?? default(int));
                    
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(LoadFromCache), this.GetType().ToString());
            }

        }

        /// <summary>
        /// Akavache's GetAndFetchLatest can emit the cached list and then a freshly fetched one, so
        /// the subscriber may run twice. A fetch happens when force is set or the cached entry is
        /// older than 24 hours: a list cached 30 hours ago gives an elapsed 30h &gt; 24h and is
        /// refetched, one cached 2 hours ago is not.
        /// </summary>
        void GetTimezones(int timeZoneToSelect, bool force = false)
        {
            try
            {
                BlobCache.LocalMachine.GetAndFetchLatest(
                        CacheKeys.Timezones,
                        () => GetTimezonesFromServer(),
                        offset =>
                        {
                            var elapsed = DateTimeOffset.Now - offset;
                            return force || elapsed > new TimeSpan(hours: 24, minutes: 0, seconds: 0);
                        }
                    )
                  .Subscribe(
                      timezones => Device.BeginInvokeOnMainThread(() =>
                      {
                          // A positive ID is looked up by string, so 48 matches an entry whose Id
                          // is "48".
                          if (timeZoneToSelect > 0)
                          {
                              var tz = timezones.Where(x => x.Id == timeZoneToSelect.ToString()).FirstOrDefault();

                              if (tz != null)
                              {
                                  SiteDetails.Timezone = tz.DisplayName;
                                  SiteDetails.TimeZoneName = tz.TimeZone;
                                  SiteDetails.TimeZoneId = Convert.ToInt32(tz.Id);
                                  IsTimezoneSelected = true;
                              }
                              else
                              {
                                  // Fixed GMT fallback values used when the ID is not in the list;
                                  // IsTimezoneSelected is not set, and the miss is logged as an
                                  // event.
                                  SiteDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                  SiteDetails.TimeZoneName = "GMT Standard Time";
                                  SiteDetails.TimeZoneId = 48;
                                  Logger.LogEvent($"Could not find timezone with ID: {timeZoneToSelect} - USING DEFAULT GMT ", nameof(GetTimezones), this.GetType().ToString());
                              }
                              
                          }
                          else
                          {
                              try
                              {
                                  // The device reports an IANA zone, which TZConvert maps to a
                                  // Windows name such as "Europe/London" to "GMT Standard Time",
                                  // then matched against each entry's TimeZone.
                                  var timeZoneInfo = TZConvert.IanaToWindows(DependencyService.Get<ITimezone>().GetTimeZone());

                                  var tz = timezones.Where(x => x.TimeZone == timeZoneInfo).FirstOrDefault();

                                  if (tz != null)
                                  {
                                      SiteDetails.Timezone = tz.DisplayName;
                                      SiteDetails.TimeZoneName = tz.TimeZone;
                                      SiteDetails.TimeZoneId = Convert.ToInt32(tz.Id);
                                      IsTimezoneSelected = true;
                                  }
                                  else
                                  {
                                      // Thrown so that a missing match falls into the same GMT
                                      // fallback as a conversion failure.
                                      throw new Exception($"Could not find timezone name: {timeZoneInfo}");
                                  }
                              }
                              catch(Exception ex)
                              {

                                  SiteDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                  SiteDetails.TimeZoneName = "GMT Standard Time";
                                  SiteDetails.TimeZoneId = 48;
                                  Logger.LogEvent($"Could not load system timezone. - USING DEFAULT GMT {ex.Message}", nameof(GetTimezones), this.GetType().ToString());
                              }
                          }


                      }),
                      err => HandleError(err, nameof(GetTimezones), this.GetType().ToString())
                  );
            }
            catch (Exception ex)
            {
                // Covers only setting up the subscription; errors from the cache or the fetch
                // arrive through the onError handler above.
                Logger.LogException(ex, nameof(GetTimezones), this.GetType().ToString());
            }
        }

        /// <summary>
        /// Passed to the cache as the fetch function; with no internet it throws
        /// NoInternetException, which reaches the subscriber's error handler instead of calling the
        /// API.
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent($"Calling API to get timezones", nameof(GetTimezonesFromServer), this.GetType().ToString());

            return await _apiService.GetTimezones();
        }

        #region Command handlers


        /// <summary>
        /// The command parameter selects the picker; only "Timezone" opens one, and the current
        /// display name is passed so the picker can show it. The chosen item returns through
        /// OnNavigatedTo.
        /// </summary>
        async void ExecuteOpenPickerCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    string commandParam = obj.ToString();

                    switch (commandParam)
                    {
                        case "Timezone":

                            var param = new NavigationParameters();
                            param.Add("pickerType", Common.Constants.PickerType.Timezone);
                            param.Add("selectedTimeZone", SiteDetails.Timezone);

                            await NavigationService.NavigateAsync($"DialogSFPicker", param);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenPickerCommand), this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Lets the user reopen the info cards at any time; unlike the first-visit path it does not
        /// touch the preference.
        /// </summary>
        async void ExecuteShowInfocardsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    param.Add("cardsList", InfoCardLists.AddSiteInfoCards);

                    await NavigationService.NavigateAsync($"InfoCardPage", param);

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteShowInfocardsCommand), this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Edit mode asks with the generic cancel confirmation and create mode with the add-site
        /// one; the answer returns through OnNavigatedTo as a "message" parameter.
        /// </summary>
        async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // confirmation dialog
                    
                    // Confirm Cancel
                    await ShowDialogMessage(IsEditMode ? _dialogMessages.ConfirmCancel : _dialogMessages.AddSite_ConfirmCancelAddProcess, false);


                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only the Name property is validated; if it fails, nothing further happens apart from
        /// CanNavigate being reset.
        /// </summary>
        async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
       
                    if (SiteDetails.ValidateProperty(nameof(SiteDetails.Name)))
                    {
                        // detect site name duplicate
                        List<DirectSite> sitesList = await BlobCache.LocalMachine.GetObject<List<DirectSite>>(string.Format(CacheKeys.Sites)).Catch(Observable.Return(new List<DirectSite>()));

                        if(sitesList == null)
                            sitesList = new List<DirectSite>();

                        bool isSiteNameDuplicate = false;

                        // Names are compared trimmed and case-insensitively, so " Home " and
                        // "home" clash; in edit mode the site's own entry, matched by Id, is
                        // excluded so keeping the same name is allowed.
                        if (IsEditMode)
                            isSiteNameDuplicate = (sitesList.Where(x => x.Name != null && x.Name.Trim().Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != SiteDetails.Id)).Count() > 0;
                        else
                            isSiteNameDuplicate = (sitesList.Where(x => x.Name != null && x.Name.Trim().Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase))).Count() > 0;


                        if (!isSiteNameDuplicate)
                        {

                            //Show loading indicator while saving
                            using (var loading = _dialogs.Loading(ElraLor.Resx.LanguageResources.Saving))
                            {
                                var locationPermissionStatus = await Common.Utils.Permissions.CheckPermissions(Permission.Location);

                                // Granted fetches coordinates first, Disabled asks the user to
                                // enable location, and any other status saves without coordinates.
                                if (locationPermissionStatus == PermissionStatus.Granted)
                                {
                                    //Get lat. long. coordinates
                                    await SetLatitudeAndLongitudeValues();

                                    // Latitude is still null only if every retry in
                                    // SetLatitudeAndLongitudeValues failed.
                                    if (SiteDetails.Latitude == null)
                                    {
                                        //Unable to Obtain Location - give option to proceed or cancel and allow user to grant permissions
                                        loading.Hide();

                                        await ShowDialogMessage(_dialogMessages.AddSite_UnableToGetLocation, false);

                                    }
                                    else
                                    {
                                        if (!IsEditMode)
                                        {
                                            //Call API
                                            await ProceedSiteRegistration();
                                        }
                                        else
                                        {
                                            await RenameSite();
                                        }
                                    }


                                }
                                else
                                {
                                    // Permission denied - ask the user to grant permissions, or navigate to settings
                                    if (locationPermissionStatus == PermissionStatus.Disabled)
                                    {
                                        loading.Hide();

                                        await ShowDialogMessage(_dialogMessages.AddSite_EnableLocationServices, false);
                                    }
                                    else
                                    {

                                        if (!IsEditMode)
                                        {
                                            //Call API
                                            await ProceedSiteRegistration();
                                        }
                                        else
                                        {
                                            await RenameSite();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Site name is duplicate
                            await ShowDialogMessage(_dialogMessages.SiteNameAlreadyExists);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception in this flow shows the add-site error message, in edit mode
                    // too.
                    await ShowDialogMessage(_dialogMessages.AddSite_ErrorOccurredAddingSite);
                    Logger.LogException(ex, nameof(ExecuteNextCommand), this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Makes up to 4 attempts, each a medium-accuracy request with a 10 second timeout, and
        /// stops at the first success. The first attempt always runs even if coordinates are
        /// already set. A failed attempt, including a null location that throws on the property
        /// access, clears both coordinates so the loop condition sees null.
        /// </summary>
        async Task SetLatitudeAndLongitudeValues()
        {
            int retryAttempts = 0;

            do
            {
                retryAttempts++;

                try
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                    var location = await Geolocation.GetLocationAsync(request);

                    SiteDetails.Latitude = location.Latitude;
                    SiteDetails.Longitude = location.Longitude;

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(SetLatitudeAndLongitudeValues), this.GetType().ToString());
                    SiteDetails.Latitude = null;
                    SiteDetails.Longitude = null;
                }
            }
            while (SiteDetails.Latitude == null && retryAttempts <4);
        }

        /// <summary>
        /// Counts failed create attempts for this view model instance and is sent with every create
        /// request; nothing here resets it.
        /// </summary>
        private int _RetryCount = 0;

        async Task ProceedSiteRegistration()
        {
            // With no internet this returns without a message or navigation, leaving the user on
            // the form.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            try
            {

                Logger.LogEvent($"Calling API to create site", nameof(ProceedSiteRegistration), this.GetType().ToString());

                //Call API
                var result = await _apiService.CreateSite(new AddSiteRequest { SiteDetails = SiteDetails, RetryCount = _RetryCount });

                if (result != null)
                {
                    Logger.LogEvent($"Site created in cloud - updating cache", nameof(ProceedSiteRegistration), this.GetType().ToString());


                    // Add new site to cache and save
                    var currentUser = BlobCache.LocalMachine.GetObject<User>(CacheKeys.CurrentUser).Catch(Observable.Return(new User())).Wait();


                    List<DirectSite> sitesList = await BlobCache.LocalMachine.GetObject<List<DirectSite>>(string.Format(CacheKeys.Sites)).Catch(Observable.Return(new List<DirectSite>()));

                    if (sitesList == null)
                        sitesList = new List<DirectSite>();

                    // The returned site is given a fixed connection state and the current user's
                    // email before it is appended to the cached list.
                    result.ConnectionState = 2;

                    result.PrimaryUserEmail = currentUser?.EmailAddress;

                    sitesList.Add(result);

                    // The whole list is written back under the same key, so the new site is added
                    // to the sites already cached.
                    await BlobCache.LocalMachine.InsertObject(CacheKeys.Sites, sitesList);

                    var param = new NavigationParameters();
                    param.Add("siteId", result.Id);

                    // The success page receives only the new site's Id.
                    await NavigationService.NavigateAsync("AddSiteSuccess", param);

                    currentUser = null;
                    sitesList = null;
                    param = null;
                }

                else
                {
                    Logger.LogEvent($"Error adding site - API returned null", nameof(ProceedSiteRegistration), this.GetType().ToString());

                    // A null result is turned into an exception so that it takes the same
                    // retry-count and error-dialog path as a failed call.
                    throw new Exception("Error adding site - API returned null");
                }
                
                result = null;
            }
            catch (Exception ex)
            {
                _RetryCount++;
                HandleError(ex, nameof(ProceedSiteRegistration), this.GetType().ToString(),_dialogMessages.AddSite_ErrorOccurredAddingSite);
            }
        }

        /// <summary>
        /// Sends the whole SiteDetails to the update API, then patches the matching cached entry by
        /// Id and returns it to the previous page. Like creation, it returns silently with no
        /// internet.
        /// </summary>
        async Task RenameSite()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            try
            {
                
                Logger.LogEvent($"Calling API to update site", nameof(RenameSite), this.GetType().ToString());

                await _apiService.UpdateSite(SiteDetails);

                Logger.LogEvent($"Site updated", nameof(RenameSite), this.GetType().ToString());

                List<DirectSite> sitesList = await BlobCache.LocalMachine.GetObject<List<DirectSite>>(string.Format(CacheKeys.Sites)).Catch(Observable.Return(new List<DirectSite>()));

                // The cached entry is found by Id, the same key the duplicate check uses to
                // exclude the site being edited.
                var updatedSite = sitesList.FirstOrDefault(h => h.Id == SiteDetails.Id);

                // Name and the time zone (its name, id and Windows id, which the site-time
                // conversions read) are copied into the cached entry. The coordinates in the
                // cache keep their previous values.
                updatedSite.Name = SiteDetails.Name;
                updatedSite.Timezone = SiteDetails.Timezone;
                updatedSite.TimeZoneId = SiteDetails.TimeZoneId;
                updatedSite.TimeZoneName = SiteDetails.TimeZoneName;

                await BlobCache.LocalMachine.InsertObject(CacheKeys.Sites, sitesList);

                var param = new NavigationParameters();
                param.Add("site", updatedSite);

                // The previous page receives the patched cached object under "site", the same key
                // this page reads to enter edit mode.
                await NavigationService.GoBackAsync(param);

                sitesList = null;
                updatedSite = null;
                param = null;
            }
            catch (Exception ex)
            {
                // A failed update shows the renaming error message; unlike creation, no retry
                // count is kept.
                HandleError(ex, nameof(RenameSite), this.GetType().ToString(), _dialogMessages.AddSite_ErrorOccurredRenamingSite);
            }
        }

        #endregion
        #endregion
    }
}
