/*
 * Drives the screen for creating a schedule for one site. It receives the site id on navigation
 * and lets the user pick an existing schedule to copy from through a picker page. On Next it
 * validates the name and description, rejects a name already cached for that site, creates the
 * schedule through the API service, appends it to the cached schedule list and opens its details
 * page. Results from the picker and from the confirm-cancel popup come back as navigation
 * parameters handled in OnNavigatedTo. Every command uses the CanNavigate flag as a guard,
 * clearing it while it runs and setting it again in finally, so a repeated tap during a run is
 * ignored.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using Xamarin.Forms;
using Akavache;
using ElraLor.Resx;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Reactive.Linq;

namespace ElraLor.ViewModels
{
    public class AddScheduleViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }

        /// <summary>
        /// Holds the popup definitions; the ConfirmCancel title is also used to recognise which
        /// popup a returned message belongs to.
        /// </summary>
        private ElraLor.Common.Constants.DialogMessages _dialogMessages;

        public AddScheduleRequest AddScheduleRequest
        {
            get => _AddScheduleRequest;
            set => SetProperty(ref _AddScheduleRequest, value);
        }

        /// <summary>
        /// Created up front so SiteId and the copy-from fields can be set on it before the user
        /// types anything.
        /// </summary>
        private AddScheduleRequest _AddScheduleRequest = new AddScheduleRequest();

        /// <summary>
        /// Kept apart from the request so it can also be passed to the picker page and used in the
        /// duplicate-name check.
        /// </summary>
        private Guid _SiteId { get; set; }


        public AddScheduleViewModel(INavigationService navigationService, IAPIService apiService, ElraLor.Common.Constants.DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // Runs before the page appears, so the request carries the site id before any command
            // can send it.
            if (parameters.ContainsKey("siteId"))
            {
                this._SiteId = parameters.GetValue<Guid>("siteId");

                AddScheduleRequest.SiteId = this._SiteId;
            }

          
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {

                // Picker result: only a Schedules selection is applied, and new Guid throws if Id
                // is not a valid GUID string, which the outer catch logs.
                if (parameters.ContainsKey("pickerType"))
                {
                    PickerType pickerType = parameters.GetValue<PickerType>("pickerType");
                    var itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");

                    switch (pickerType)
                    {
                        case PickerType.Schedules:

                            AddScheduleRequest.CopyScheduleFromName = itemSelected.DisplayName;
                            AddScheduleRequest.CopyScheduleFromId = new Guid(itemSelected.Id);
                            break;
                        default:
                            break;
                    }
                }

                if (parameters.ContainsKey("message"))
                {
                    // Blocks commands while the popup answer is handled; the outer finally
                    // restores the flag on every path.
                    CanNavigate = false;

                    ElraLor.Model.DialogMessage dialogMessage = parameters.GetValue<ElraLor.Model.DialogMessage>("message");

                    //handle yes / no responses from popup message dialog
                    var result = dialogMessage.Result;
                    // Matched by title, so only the confirm-cancel popup's answer is acted on and
                    // other messages are ignored.
                    if (dialogMessage.Title == this._dialogMessages.ConfirmCancel.Title)
                    {
                        switch (dialogMessage.Result)
                        {

                            // Button2 confirms the cancel: the absolute URI resets the stack to
                            // the main page with the schedules tab selected, leaving this page
                            // behind.
                            case "Button2":
                                CanNavigate = false;
                                try
                                {
                                    //we've been instructed to cancel the schedule - navigate back to schedules list
                                    await NavigationService.NavigateAsync($"/NavigationPage/MainPage?selectedTab=SchedulesList");

                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                                break;
                            case "Button1": //No
                                break;

                            default:
                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddScheduleViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }

        }



        private async void ExecuteOpenPickerCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    string commandParam = obj.ToString();

                    // Passes the current copy-from id and the site id; the user's choice returns
                    // as pickerType and selectedPickerItem in OnNavigatedTo.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "pickerType", PickerType.Schedules },
                        {"selectedSchedule", AddScheduleRequest.CopyScheduleFromId },
                        {"siteId", _SiteId }
                    };


                    await NavigationService.NavigateAsync($"DialogSFPicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenPickerCommand), typeof(AddScheduleViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {

            if (CanNavigate)
            {

                CanNavigate = false;
                try
                {
                    // Only shows the popup; the user's answer arrives later through OnNavigatedTo
                    // under the message parameter.
                    await ShowDialogMessage(this._dialogMessages.ConfirmCancel, false);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddScheduleViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // Both calls run before the results are combined, so each property is
                    // validated even when the first one fails.
                    bool nameOK = AddScheduleRequest.ValidateProperty(nameof(AddScheduleRequest.ScheduleName));
                    bool descOK = AddScheduleRequest.ValidateProperty(nameof(AddScheduleRequest.ScheduleDescription));
                    if (nameOK && descOK)
                    {
                        // A failed cache read is replaced by an empty list through Catch, and a
                        // null result by the next line, so the check below has a list to work on.
                        var schedulesResult = await (Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>(string.Format(CacheKeys.Schedules))).Catch(Observable.Return(new List<DirectSchedule>())).GetAwaiter();
                        var schedules = schedulesResult ?? new List<DirectSchedule>();

                        // Duplicate check within this site only, trimming both names and ignoring
                        // case: a cached " Morning " blocks a new "morning".
                        if (schedules.Where(x => x.SiteId == _SiteId && x.ScheduleName.Trim().Equals(AddScheduleRequest.ScheduleName.Trim(), StringComparison.OrdinalIgnoreCase)).Count() < 1)
                        {
                            //schedule name entered doesn't already exist - continue
                            if (Connectivity.NetworkAccess != NetworkAccess.None)
                            {
                                // With no network access this block is skipped and the command
                                // ends without saving, navigating or showing a message. The
                                // loading popup is disposed when the using block exits, including
                                // when an exception leaves it.
                                using (IProgressDialog indicator = this._dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                                {

                                    //connected to network
                                    Logger.LogEvent("Calling API to create schedule", nameof(ExecuteNextCommand), typeof(AddScheduleViewModel).ToString());
                                    DirectSchedule createScheduleResponse = await this._apiService.CreateSchedule(AddScheduleRequest);

                                    if (createScheduleResponse != null)
                                    {
                                        //save schedule to cache
                                        Logger.LogEvent("Schedule created in cloud - updating cache", nameof(ExecuteNextCommand), typeof(AddScheduleViewModel).ToString());
                                        // The cached list is extended with the server's copy and
                                        // written back under the same key, so the next duplicate
                                        // check sees the new name.
                                        schedules.Add(createScheduleResponse);
                                        await (Akavache.BlobCache.LocalMachine.InsertObject<List<DirectSchedule>>(string.Format(CacheKeys.Schedules), schedules));




                                        //navigate
                                        NavigationParameters parameters = new NavigationParameters
                                        {
                                            { "selectedSchedule", createScheduleResponse },
                                            { "fromAdd", true }
                                        };

                                        // Hands the created schedule and a fromAdd flag to the
                                        // details page.
                                        await NavigationService.NavigateAsync($"ScheduleDetailsPage", parameters);

                                    }
                                    else
                                    {
                                        Logger.LogEvent("Schedule could not be created in cloud - API returned NULL", nameof(ExecuteNextCommand), typeof(AddScheduleViewModel).ToString());
                                        // Turns a null API result into an exception so it takes
                                        // the same catch path as a failed call.
                                        throw new Exception("Schedule not returned from API");
                                    }
                                }
                            }
                        }
                        else
                        {
                            //a schedule already exists with the same name - show error message popup
                            await ShowDialogMessage(this._dialogMessages.ScheduleNameAlreadyExists, true);
                        }

                        schedules = null;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in this command increments the request's retry counter before
                    // the error is handled with the add-schedule error message.
                    AddScheduleRequest.RetryCount++;
                    HandleError(ex, nameof(ExecuteNextCommand), typeof(AddScheduleViewModel).ToString(), this._dialogMessages.AddSchedule_ErrorOccurredAddingSchedule);
                }

                finally
                {
                    CanNavigate = true;
                }

            }
        }
    }
}
