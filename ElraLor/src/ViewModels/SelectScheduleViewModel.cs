/*
 * Lists cached schedules and lets the user pick from them in one of three modes: importing from
 * another schedule, changing one zone's schedule, or copying the current schedule over others.
 * OnNavigatingTo reads the site, zone, current schedule and mode from the navigation parameters
 * and sets the headings. OnNavigatedTo then loads the list, or, when a matching confirmation
 * result arrives, runs the overwrite. A tap returns the pick, saves a zone change, or toggles a
 * check mark, and Save asks for confirmation first. After a change, the cached zone list under
 * "Zones" plus the site id is patched so it matches the server. The commands share the CanNavigate
 * flag so that a second tap is ignored while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ElraLor.ViewModels
{
    public class SelectScheduleViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the dialog definitions; the title of OverwriteSchedule_Confirmation is also how
        /// a returning dialog result is recognised.
        /// </summary>
        private DialogMessages _dialogMessages;
        private IAPIService _apiService;

        public ICommand ScheduleSelectedCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Replaced with a new collection on every load rather than edited in place.
        /// </summary>
        private ObservableCollection<DirectSchedule> _Schedules;
        public ObservableCollection<DirectSchedule> Schedules
        {
            get => _Schedules;
            set => SetProperty(ref _Schedules, value);
        }

        /// <summary>
        /// The schedule the page was opened for: it is left out of the list, and in copy mode it is
        /// the source. OnNavigatingTo writes the backing field directly, so that assignment raises
        /// no change notification.
        /// </summary>
        private Guid _CurrentScheduleId;

        public Guid CurrentScheduleId
        {
            get => _CurrentScheduleId;
            set => SetProperty(ref _CurrentScheduleId, value);
        }

        /// <summary>
        /// Set by the view's selection; the change-zone branch reads this rather than the command
        /// argument.
        /// </summary>
        private DirectSchedule _SelectedSchedule;
        public DirectSchedule SelectedSchedule
        {
            get => _SelectedSchedule;
            set => SetProperty(ref _SelectedSchedule, value);
        }

        /// <summary>
        /// Resolved from the loaded list by CurrentScheduleId. It stays null until a load finds
        /// that id, and it supplies the name and object used after a copy.
        /// </summary>
        private DirectSchedule _CurrentSchedule;

        private string _Title;
        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        private string _Subtitle;
        public string Subtitle
        {
            get => _Subtitle;
            set => SetProperty(ref _Subtitle, value);
        }

        /// <summary>
        /// True only when the filtered list has at least one entry; a null result sets it false.
        /// </summary>
        private bool _ShowTitle;
        public bool ShowTitle
        {
            get => _ShowTitle;
            set => SetProperty(ref _ShowTitle, value);
        }

        /// <summary>
        /// Only ever cleared here, on success, on error and on a setup failure.
        /// </summary>
        private bool _IsRefreshing;

        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// Set true only in copy mode; the other modes leave it at its current value.
        /// </summary>
        private bool _IsMultiselect;

        public bool IsMultiselect
        {
            get => _IsMultiselect;
            set => SetProperty(ref _IsMultiselect, value);
        }

        private bool _HasNoOtherSchedules;
        public bool HasNoOtherSchedules
        {
            get => _HasNoOtherSchedules;
            set => SetProperty(ref _HasNoOtherSchedules, value);
        }

        /// <summary>
        /// Left at the enum's default when the parameter is absent, so switches on it may then
        /// match no case.
        /// </summary>
        private SelectScheduleMode _SelectScheduleMode;

        /// <summary>
        /// Guid.Empty unless passed in; the list filter compares SiteId against it.
        /// </summary>
        private Guid _SiteId;
        private Guid _ZoneId;

        /// <summary>
        /// Each command is bound to a private handler; the three handlers share the CanNavigate
        /// guard.
        /// </summary>
        public SelectScheduleViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
        }

        /// <summary>
        /// Every key is optional; a missing key leaves that field's earlier value in place.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                _SiteId = parameters.GetValue<Guid>("siteId");
            }

            if (parameters.ContainsKey("zoneId"))
            {
                _ZoneId = parameters.GetValue<Guid>("zoneId");
            }

            if (parameters.ContainsKey("currentScheduleId"))
            {
                _CurrentScheduleId = parameters.GetValue<Guid>("currentScheduleId");
            }

            if (parameters.ContainsKey("selectScheduleMode"))
            {
                _SelectScheduleMode = parameters.GetValue<SelectScheduleMode>("selectScheduleMode");
                switch (_SelectScheduleMode)
                {
                    case SelectScheduleMode.ImportSchedule:
                        Title = LanguageResources.ImportSchedulePlan;
                        Subtitle = LanguageResources.FromWhichScheduleDoYouWantToImportTheSelectedDay;
                        break;
                    case SelectScheduleMode.ChangeZoneSchedule:
                        Title = LanguageResources.ChangeZoneSchedule;
                        Subtitle = LanguageResources.SelectTheSheduleYouWantToApply;
                        break;
                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                        Title = LanguageResources.CopyScheduleTo;
                        Subtitle = LanguageResources.SelectTheShedulesYouWantToOverwrite;
                        // Turns the list into a checklist: taps toggle IsSelected instead of
                        // leaving the page.
                        IsMultiselect = true;
                        break;
                }
            }
        }

        /// <summary>
        /// As an async void override nothing awaits it, so the catch below is where its errors end
        /// and are logged.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // A forced load happens only when the mode parameter is present; a navigation that
                // carries only a message does not reload the list.
                if (parameters.ContainsKey("selectScheduleMode"))
                {
                    GetSchedules(true);
                }

                if (parameters.ContainsKey("message"))
                {
                    var dialogMessage = parameters.GetValue<DialogMessage>("message");

                    // The dialog is matched by its title string, and only the result "Button2"
                    // starts the overwrite; any other result does nothing.
                    if (dialogMessage.Title == _dialogMessages.OverwriteSchedule_Confirmation.Title)
                    {
                        switch (dialogMessage.Result)
                        {
                            case "Button2":
                                await OverwriteSchedules();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), GetType().ToString());
            }
        }

        /// <summary>
        /// The cached "Schedules" entry is shown first, and the server is asked again when the
        /// predicate allows. The subscriber can therefore run twice, once for the cached list and
        /// once for the fresh one, and each run rebuilds the list. The try block only catches
        /// failures while the pipeline is being set up; later failures reach the error callback.
        /// </summary>
        private void GetSchedules(bool force = false)
        {
            var cache = BlobCache.LocalMachine;

            try
            {
                cache
                    .GetAndFetchLatest("Schedules", GetSchedulesFromServer, (offset) =>
                    {
                        // Fetch when forced or when the cached copy is over a day old: an entry
                        // stored 25 hours ago is refreshed, one stored 3 hours ago is not.
                        TimeSpan elapsed = DateTimeOffset.Now - offset;
                        return force || elapsed > new TimeSpan(24, 0, 0);
                    })
                    .Subscribe(
                        schedules => Device.BeginInvokeOnMainThread(() =>
                        {
                            if (schedules != null)
                            {
                                // The default schedule is found before filtering so that it can be
                                // put back even if the site filter removed it.
                                var currentSchedule = schedules.FirstOrDefault(x => x.IsDefault);
                                if (_CurrentScheduleId != Guid.Empty)
                                    _CurrentSchedule = schedules.FirstOrDefault(x => x.Id == _CurrentScheduleId);

                                switch (_SelectScheduleMode)
                                {
                                    case SelectScheduleMode.ImportSchedule:
                                    case SelectScheduleMode.ChangeZoneSchedule:
                                        // Keeps this site's schedules minus the current one. The
                                        // default is inserted again unless it is the current
                                        // schedule, so a default from another site still appears.
                                        schedules = schedules.Where(x => x.SiteId == _SiteId && x.Id != _CurrentScheduleId).ToList();
                                        if (currentSchedule != null)
                                        {
                                            if (!schedules.Contains(currentSchedule))
                                                if (CurrentScheduleId != currentSchedule.Id)
                                                    schedules.Insert(0, currentSchedule);
                                        }
                                        break;
                                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                                        // Copy targets never include the default schedule or the
                                        // source itself.
                                        schedules = schedules.Where(x => x.SiteId == _SiteId && x.Id != _CurrentScheduleId && x.IsDefault == false).ToList();
                                        break;
                                }

                                ShowTitle = schedules.Count > 0;
                                // Default schedules come first and the rest follow by name, so the
                                // earlier Insert(0) position does not matter.
                                Schedules = new ObservableCollection<DirectSchedule>(schedules.OrderByDescending(x => x.IsDefault).ThenBy(x => x.ScheduleName));
                            }
                            else
                            {
                                ShowTitle = false;
                                Schedules = new ObservableCollection<DirectSchedule>();
                            }


                            // Worked out from the final collection, so it is also true after a
                            // null result.
                            HasNoOtherSchedules = Schedules.Count < 1;

                            IsRefreshing = false;
                        }),
                        err =>
                        {
                            IsRefreshing = false;
                            HandleError(err, nameof(GetSchedules), GetType().ToString());
                        }
                    );
            }
            catch (Exception exc)
            {
                IsRefreshing = false;
                Logger.LogException(exc, nameof(GetSchedules), GetType().ToString());
            }
        }

        /// <summary>
        /// Serves as the fetch function for GetAndFetchLatest. Without internet access it throws
        /// NoInternetException, which reaches GetSchedules' error callback and clears IsRefreshing.
        /// </summary>
        public async Task<List<DirectSchedule>> GetSchedulesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get schedules for sites", nameof(GetSchedulesFromServer), GetType().ToString());
            return await _apiService.GetAllSchedulesForSites();
        }

        /// <summary>
        /// Guarded by CanNavigate, which is cleared for the whole handler and restored in finally,
        /// so a second tap during the await is ignored.
        /// </summary>
        private async void ExecuteScheduleSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A wrong argument type throws here and is reported by the catch below.
                    var schedule = (DirectSchedule)obj;

                    switch (_SelectScheduleMode)
                    {
                        case SelectScheduleMode.ImportSchedule:

                            // The chosen schedule is handed back to the previous page as
                            // "importFromSchedule".
                            var importParams = new NavigationParameters();
                            importParams.Add("importFromSchedule", schedule);
                            await NavigationService.GoBackAsync(importParams);
                            break;

                        case SelectScheduleMode.ChangeZoneSchedule:

                            // The new schedule id comes from SelectedSchedule, which the view
                            // binding is expected to have set before the command fires.
                            var request = new UpdateScheduleForZonesRequest
                            {
                                NewScheduleId = _SelectedSchedule.Id,
                                SiteId = _SiteId,
                                ZoneIds = new List<Guid>() { _ZoneId }
                            };

                            // The loading dialog stays up until the API call, the cache update and
                            // the back navigation are all done.
                            using (var progress = _dialogs.Loading(LanguageResources.Saving))
                            {
                                Logger.LogEvent("Calling API to update schedule for zones", nameof(ExecuteScheduleSelectedCommand), GetType().ToString());
                                await _apiService.UpdateScheduleForZones(request);

                                Logger.LogEvent("Zone schedules updated in cloud - updating cache", nameof(ExecuteScheduleSelectedCommand), GetType().ToString());
                                // A missing or unreadable cache entry becomes an empty list, so
                                // the write below still runs and stores that empty list.
                                var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                                var zone = zones.FirstOrDefault(x => x.Id == _ZoneId);
                                if (zone != null)
                                {
                                    // The cached zone gets both the id and the schedule object, so
                                    // screens reading the cache see the change without a refetch.
                                    zone.DirectZoneSetting.ScheduleId = _SelectedSchedule.Id;
                                    zone.DirectZoneSetting.DirectSchedule = _SelectedSchedule;
                                }

                                await BlobCache.LocalMachine.InsertObject($"Zones{_SiteId}", zones);

                                var navigationParams = new NavigationParameters();
                                // "selectedZone" is passed back only when the zone was in the
                                // cache.
                                if (zone != null)
                                    navigationParams.Add("selectedZone", zone);
                                await NavigationService.GoBackAsync(navigationParams);
                            }

                            break;

                        case SelectScheduleMode.CopyScheduleToOtherSchedules:

                            // Toggles the check mark, so tapping the same schedule twice leaves it
                            // unselected.
                            if (!SelectedSchedule.IsSelected)
                                SelectedSchedule.IsSelected = true;
                            else
                                SelectedSchedule.IsSelected = false;

                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Only a change-zone failure shows a specific error dialog; the other modes
                    // pass null.
                    HandleError(ex, nameof(ExecuteScheduleSelectedCommand), GetType().ToString(),
                        _SelectScheduleMode == SelectScheduleMode.ChangeZoneSchedule ? _dialogMessages.ChangeZoneScheduleError : null);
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
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The confirmation is shown only if at least one schedule is checked, and its Detail is
        /// filled in with the source schedule's name. Any overwrite happens later, when
        /// OnNavigatedTo receives the dialog's result.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Schedules != null && Schedules.Count(x => x.IsSelected) > 0)
                    {
                        var message = _dialogMessages.OverwriteSchedule_Confirmation;
                        message.Detail = string.Format(message.Detail, _CurrentSchedule.ScheduleName);
                        await ShowDialogMessage(message);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSaveCommand), GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Acts only in copy mode, and only when at least one schedule is checked. The server
        /// copies CurrentScheduleId over every checked id, then the cached zones are updated to
        /// match.
        /// </summary>
        private async Task OverwriteSchedules()
        {
            try
            {
                switch (_SelectScheduleMode)
                {
                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                        var selectedSchedules = Schedules.Where(x => x.IsSelected).Select(x => x.Id).ToList();
                        if (selectedSchedules.Count >= 1)
                        {
                            var request = new OverwriteSchedulesRequest
                            {
                                ScheduleId = _CurrentScheduleId,
                                SiteId = _SiteId,
                                ScheduleIdsToOverwrite = selectedSchedules
                            };

                            using (var progress = _dialogs.Loading(LanguageResources.Saving))
                            {
                                Logger.LogEvent("Calling API to overwrite schedules", nameof(OverwriteSchedules), GetType().ToString());
                                await _apiService.OverwriteSchedules(request);

                                Logger.LogEvent("Schedules overwritten in cloud - updating cache", nameof(OverwriteSchedules), GetType().ToString());

                                var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                                // Guards against a null list stored under the key, which Catch
                                // does not replace.
                                if (zones == null) zones = new List<DirectZone>();

                                // Zones that used any overwritten schedule are pointed at the
                                // source. For example, copying S1 over S2 and S3 moves zones on S2
                                // or S3 to S1, and a zone on S4 stays unchanged.
                                var updatedZones = zones
                                    .Where(x => selectedSchedules.Contains(x.DirectZoneSetting.ScheduleId))
                                    .ToList();
                                foreach (var zone in updatedZones)
                                {
                                    zone.DirectZoneSetting.ScheduleId = _CurrentScheduleId;
                                    zone.DirectZoneSetting.DirectSchedule = _CurrentSchedule;
                                }

                                await BlobCache.LocalMachine.InsertObject($"Zones{_SiteId}", zones);

                                // The success page receives the source name and the names of every
                                // checked target.
                                var navigationParams = new NavigationParameters();
                                navigationParams.Add("scheduleName", _CurrentSchedule.ScheduleName);
                                navigationParams.Add("scheduleNames", Schedules.Where(x => x.IsSelected).Select(x => x.ScheduleName).ToList());
                                await NavigationService.NavigateAsync("CopyScheduleSuccess", navigationParams);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the call, the cache update or the navigation shows the
                // CouldNotCopySchedule dialog.
                HandleError(ex, nameof(OverwriteSchedules), typeof(SchedulesListViewModel).ToString(), _dialogMessages.CouldNotCopySchedule);
            }
        }
    }
}
