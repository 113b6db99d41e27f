/*
 * Drives a page that shows one heating zone: its current mode, target temperature, appliance list
 * and lock state, and lets the user change them. A zone arrives through navigation parameters, is
 * shown at once by UpdateDisplay, and is then refreshed in the background from the API. Each
 * change (override, temperature, lock) follows the same order. The new value is written into the
 * "Zones"+SiteId list in the local Akavache cache, SelectedZone takes the cached copy and the
 * display is redrawn. Only then is an unawaited API call fired, whose failures go to HandleError.
 * Results from dialogs and other pages come back through OnNavigatedTo as named parameters.
 */
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using ElraLor.Services;
using ElraLor.Views;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// View model behind the zone overview page. UpdateDisplay is the one place that turns
    /// SelectedZone into the bound display properties, and most actions end by calling it.
    /// </summary>
    public class ZoneOverviewPageViewModel : BaseViewModel
    {
        /// <summary>
        /// API client used for the zone refresh, override, temperature, lock and appliance delete
        /// calls; it is set once in the constructor.
        /// </summary>
        private IAPIService _apiService;
        /// <summary>
        /// Dialog definitions; OnNavigatedTo compares a returned message's Title with the delete
        /// confirmation's Title to know which dialog is being answered.
        /// </summary>
        private DialogMessages _dialogMessages;

        /// <summary>
        /// Page background; UpdateBackgroundColourBasedOnTempIndex sets it back to this same value
        /// whenever the zone is in neither eco nor comfort mode.
        /// </summary>
        private Color _BackgroundColor = Color.FromHex("#FF2F3F51");

        /// <summary>
        /// Gradient start; it holds the neutral value outside eco and comfort mode and a fixed
        /// value inside them.
        /// </summary>
        private Color _StartColor = Color.FromHex("#FF2F3F51");

        /// <summary>
        /// Gradient end; it follows the same rule as StartColor.
        /// </summary>
        private Color _EndColor = Color.FromHex("#FF2F3F51");

        /// <summary>
        /// Selectable target temperatures. The constructor fills it with 7 to 30 inclusive, so list
        /// index = temperature - 7 (21 sits at index 14). Clamping code throughout reads its first
        /// and last entries, so it must never be empty.
        /// </summary>
        private List<int> _TemperatureList = new List<int>();

        /// <summary>
        /// Bound to picker movement; the parameter is the picked index, and it is only used to
        /// recolour the page while editing.
        /// </summary>
        public ICommand TemperatureChangedCommand { get; set; }

        /// <summary>
        /// The parameter is a button id string, "1" to "4".
        /// </summary>
        public ICommand OpenOverridePopupCommand { get; set; }

        /// <summary>
        /// Reopens the override dialog with the family of the override already active preselected.
        /// </summary>
        public ICommand OpenOverridePopupFromCurrentOverrideCommand { get; set; }

        /// <summary>
        /// Commits the picked temperature; it does nothing unless edit mode is on.
        /// </summary>
        public ICommand SetTemperatureCommand { get; set; }

        /// <summary>
        /// Opens the schedule picker for this zone.
        /// </summary>
        public ICommand ChangeScheduleCommand { get; set; }
        /// <summary>
        /// The parameter is the tapped DirectAppliance.
        /// </summary>
        public ICommand OpenApplianceContextCommand { get; set; }
        public ICommand OpenCurrentScheduleCommand { get; set; }
        /// <summary>
        /// The parameter is the switch's new bool value.
        /// </summary>
        public ICommand ToggleLockCommand { get; set; }

        #region property fields

        /// <summary>
        /// The zone being shown. The cache and server refresh paths replace it with a new object,
        /// while RefreshAppliancesFromCache edits its appliance list in place.
        /// </summary>
        private DirectZone _SelectedZone;

        private bool _IsRefreshing;

        /// <summary>
        /// Sorted by FriendlyName whenever it is rebuilt; ApplianceListHeight is derived from its
        /// count.
        /// </summary>
        private ObservableCollection<DirectAppliance> _Appliances;

        /// <summary>
        /// The appliance the context dialog acts on. It is set before the dialog opens and read
        /// when the dialog's result returns.
        /// </summary>
        private DirectAppliance _SelectedAppliance;

        /// <summary>
        /// An index into TemperatureList, not a temperature.
        /// </summary>
        private int _SelectedTemperatureIndex;

        /// <summary>
        /// Bound lock switch; when a toggle fails it is set to the opposite of the requested value.
        /// </summary>
        private bool _LockToggleValue;

        /// <summary>
        /// While true, the picker edits the current mode's temperature. Back cancels the edit and
        /// SetTemperature commits it.
        /// </summary>
        private bool _InEditTempMode;

        /// <summary>
        /// True for Away and Shutdown, where an image is shown instead of a temperature.
        /// </summary>
        private bool _DisplayModeImage;

        private bool _DisplayScheduleDetails;

        private bool _DisplayOverrideDetails;

        private string _PageSubtitle;

        private string _NextModeChangeString;

        private string _UntilNextModeChangeString;

        private int _ApplianceListHeight;

        /// <summary>
        /// In this class only UpdateDisplay sets this and InComfortMode, and at most one of them is
        /// true. Together they choose which temperature SetTemperature writes and whether
        /// temperature colours are used.
        /// </summary>
        private bool _InEcoMode;

        private bool _InComfortMode;

        /// <summary>
        /// The temperature of the current mode as shown; UpdateDisplay clamps it into 7..30.
        /// </summary>
        private int _CurrentModeTemp;

        #endregion property fields

        /// <summary>
        /// Handles the override buttons. "1" applies Timer at once with no end date, which
        /// UpdateDisplay treats as following the schedule's current period. "2", "3" and "4" open
        /// DialogOverride with Eco, Comfort or Away preselected; the chosen end time comes back
        /// through OnNavigatedTo as an OverridePopupResult and is applied there. Any other id
        /// throws, and the catch logs it. CanNavigate stays false meanwhile, so a second tap while
        /// this one awaits does nothing, and finally restores it.
        /// </summary>
        private async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    string buttonSelected = (string)obj;

                    if (buttonSelected == "1")
                    {
                        await ApplyZoneOverride(ApplianceMode.Timer, null);
                    }
                    else
                    {
                        // This initial value only satisfies definite assignment; every path that
                        // reaches the navigation assigns it in the switch.
                        OverrideMode modeToOverrideTo = OverrideMode.Eco;

                        switch (buttonSelected)
                        {
                            case "2":
                                modeToOverrideTo = OverrideMode.Eco;
                                break;

                            case "3":
                                modeToOverrideTo = OverrideMode.Comfort;
                                break;

                            case "4":
                                modeToOverrideTo = OverrideMode.Away;
                                break;

                            default:
                                throw new Exception("Invalid button selected: " + buttonSelected);
                        }

                        NavigationParameters param = new NavigationParameters();
                        param.Add("overrideMode", modeToOverrideTo);
                        param.Add("zoneId", SelectedZone.Id);
                        param.Add("overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected);
                        param.Add("currentZoneSetting", SelectedZone.DirectZoneSetting);
                        await NavigationService.NavigateAsync("DialogOverride", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOpenOverridePopupCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Maps the zone's active mode to its override family so the dialog opens on that family.
        /// Any of the Now, Constant or Timed variants of Eco, Comfort or Away maps to that family.
        /// A mode outside those nine, such as Timer, leaves the Eco default.
        /// </summary>
        private async void ExecuteOpenOverridePopupFromCurrentOverrideCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    short mode = SelectedZone.DirectZoneSetting.CurrentMode;

                    OverrideMode modeToOverrideTo = OverrideMode.Eco;

                    switch (mode)
                    {
                        case (short)ApplianceMode.EcoNow:
                        case (short)ApplianceMode.EcoConstant:
                        case (short)ApplianceMode.EcoTimed:
                            modeToOverrideTo = OverrideMode.Eco;
                            break;

                        case (short)ApplianceMode.ComfortNow:
                        case (short)ApplianceMode.ComfortConstant:
                        case (short)ApplianceMode.ComfortTimed:
                            modeToOverrideTo = OverrideMode.Comfort;
                            break;

                        case (short)ApplianceMode.AwayNow:
                        case (short)ApplianceMode.AwayConstant:
                        case (short)ApplianceMode.AwayTimed:
                            modeToOverrideTo = OverrideMode.Away;
                            break;
                    }

                    NavigationParameters param = new NavigationParameters();

                    param.Add("overrideMode", modeToOverrideTo);
                    param.Add("zoneId", SelectedZone.Id);
                    param.Add("overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected);
                    param.Add("currentZoneSetting", SelectedZone.DirectZoneSetting);

                    await NavigationService.NavigateAsync("DialogOverride", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOpenOverridePopupFromCurrentOverrideCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Optimistic override. With no internet it returns silently before touching anything.
        /// Otherwise it sets CurrentMode and OverrideDateTo on the zone inside the cached list,
        /// writes the whole list back, adopts the cached object as SelectedZone and redraws, all
        /// before the server is told. The API call is started with Task.Factory.StartNew on an
        /// async lambda and is not awaited. Its exceptions are handled inside the lambda by
        /// HandleError; the outer catch only sees cache and display failures.
        /// </summary>
        private async Task ApplyZoneOverride(ApplianceMode mode, DateTime? overrideEndDate)
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;

                // now update the cache with the new setting
                var matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));

                // If the cache read fails, Catch substitutes an empty list. No zone then matches,
                // nothing is written, and SelectedZone keeps its old setting while the API call
                // still goes out.
                if (matchingZoneList != null)
                {
                    DirectZone matchingZone = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                    if (matchingZone != null)
                    {
                        if (matchingZone.DirectZoneSetting != null)
                        {
                            matchingZone.DirectZoneSetting.CurrentMode = (short)mode;
                            matchingZone.DirectZoneSetting.OverrideDateTo = overrideEndDate;
                        }
                        await BlobCache.LocalMachine.InsertObject<List<DirectZone>>("Zones" + SelectedZone.SiteId, matchingZoneList);

                        // SelectedZone becomes the object held in the cached list, so the display
                        // shows the new mode.
                        SelectedZone = matchingZone;
                    }
                }

                UpdateDisplay();

                // The lambda reads SelectedZone when it runs, so the request uses whichever zone
                // is current at that moment.
                var unused = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        Logger.LogEvent("Calling API to apply zone override: mode: " + mode, "ApplyZoneOverride", typeof(ZoneOverviewPageViewModel).ToString());

                        DirectApplianceCommandResponse response = await _apiService.ApplyZoneOverride(

                            new ZoneOverrideRequest
                            {
                                SiteId = SelectedZone.SiteId,
                                ZoneId = SelectedZone.Id,
                                Mode = (short)mode,
                                OverrideDateTo = overrideEndDate
                            }
                            );

                        await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex, "ApplyZoneOverride", "ZoneOverviewPageViewModel", null, SelectedZone.SiteId);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ApplyZoneOverride", typeof(ZoneOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Commits the picked temperature while in edit mode; outside edit mode it does nothing.
        /// With no internet it returns early and edit mode stays on, while finally still restores
        /// CanNavigate. Otherwise the value goes into EcoTemp when InEcoMode, into ComfortTemp when
        /// InComfortMode, or into neither. The cached list is written back, CurrentModeTemp is
        /// updated, the display is redrawn and edit mode ends, and then the matching API call is
        /// fired in the background. Example: picking index 14 in eco mode gives 21, stored as
        /// EcoTemp 21.
        /// </summary>
        private async void ExecuteSetTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        if (InEditTempMode)
                        {
                            // This is read before any await, so it is the value picked at the
                            // moment of the tap.
                            int tempSelected = TemperatureList[SelectedTemperatureIndex];

                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                                return;

                            // now update the cache with the new setting
                            List<DirectZone> matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));

                            if (matchingZoneList != null)
                            {
                                DirectZone matchingZone = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                                if (matchingZone != null)
                                {
                                    if (matchingZone.DirectZoneSetting != null)
                                    {
                                        // In neither mode (Away, Shutdown, Timer with no period)
                                        // the setting is left as it is, but the list is still
                                        // written back.
                                        if (InEcoMode)
                                            matchingZone.DirectZoneSetting.EcoTemp = (short)tempSelected;
                                        else if (InComfortMode)
                                            matchingZone.DirectZoneSetting.ComfortTemp = (short)tempSelected;
                                    }
                                    await BlobCache.LocalMachine.InsertObject<List<DirectZone>>("Zones" + SelectedZone.SiteId, matchingZoneList);

                                    SelectedZone = matchingZone;
                                }
                            }
                            // Set at once so the bound temperature shows the new value; the
                            // main-thread work queued by UpdateDisplay sets it again from the zone
                            // setting.
                            CurrentModeTemp = tempSelected;
                            UpdateDisplay();
                            InEditTempMode = false;

                            // InEcoMode is read again when the lambda runs, and any other state
                            // sends the comfort update. The short casts cannot overflow because
                            // every entry is between 7 and 30.
                            var unused = Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    DirectApplianceCommandResponse response;

                                    if (InEcoMode)
                                    {
                                        Logger.LogEvent("Calling API to update eco temp of zone", "ExecuteSetTemperatureCommand", typeof(ZoneOverviewPageViewModel).ToString());

                                        response = await _apiService.UpdateZoneEcoTemperature(
                                            new UpdateZoneTempRequest
                                            {
                                                SiteId = SelectedZone.SiteId,
                                                ZoneId = SelectedZone.Id,
                                                NewTemperature = (short)tempSelected
                                            }
                                            );
                                    }
                                    else
                                    {
                                        Logger.LogEvent("Calling API to update comfort temp of zone", "ExecuteSetTemperatureCommand", typeof(ZoneOverviewPageViewModel).ToString());

                                        response = await _apiService.UpdateZoneComfortTemperature(
                                        new UpdateZoneTempRequest
                                        {
                                            SiteId = SelectedZone.SiteId,
                                            ZoneId = SelectedZone.Id,
                                            NewTemperature = (short)tempSelected
                                        }
                                        );
                                    }

                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                                }
                                catch (Exception ex)
                                {
                                    HandleError(ex, "ApplyZoneOverride", "ZoneOverviewPageViewModel", null, SelectedZone.SiteId);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteSetTemperatureCommand", typeof(ZoneOverviewPageViewModel).ToString());
                    }
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// In edit mode, Back cancels the edit instead of leaving the page. CurrentModeTemp is
        /// clamped into 7..30 and the picker index moves back to it: 35 becomes 30 at index 23, and
        /// 4 becomes 7 at index 0. UpdateDisplay then restores mode, colours and temperature from
        /// SelectedZone. Outside edit mode it goes back and passes refreshSite=true to the previous
        /// page.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (InEditTempMode)
                    {
                        InEditTempMode = false;
                        if (CurrentModeTemp < TemperatureList[0])
                            CurrentModeTemp = TemperatureList[0];
                        if (CurrentModeTemp > TemperatureList[TemperatureList.Count - 1])
                            CurrentModeTemp = TemperatureList[TemperatureList.Count - 1];

                        // The clamped value is always in the list, so FirstOrDefault finds it and
                        // IndexOf returns its position rather than -1.
                        SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == CurrentModeTemp));
                        UpdateDisplay();
                    }
                    else
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("refreshSite", true);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Opens ZoneSettingsPage with SelectedZone.Clone() rather than the live object.
        /// </summary>
        private async void ExecuteZoneSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedZone", SelectedZone.Clone());
                    await NavigationService.NavigateAsync("ZoneSettingsPage", param);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex, "ExecuteZoneSettingsCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// The tapped appliance is remembered before the dialog opens because
        /// DialogApplianceContext is given no parameters. Its choice returns as
        /// applianceContextResult in OnNavigatedTo, which acts on SelectedAppliance.
        /// </summary>
        private async void ExecuteOpenApplianceContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedAppliance = (DirectAppliance)obj;
                    await NavigationService.NavigateAsync("DialogApplianceContext");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex, "ExecuteOpenApplianceContextCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Opens the zone's current schedule with the site-local day as a Monday-first index:
        /// ((int)DayOfWeek + 6) % 7 maps Monday (1) to 0, Saturday (6) to 5 and Sunday (0) to 6.
        /// </summary>
        private async void ExecuteOpenCurrentScheduleCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();

                    param.Add("selectedSchedule", SelectedZone.DirectZoneSetting.DirectSchedule);
                    param.Add("currentDay", ((int)App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).DayOfWeek + 6) % 7);

                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex, "ExecuteOpenCurrentScheduleCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Opens SelectSchedule in ChangeZoneSchedule mode with the site id, the zone id and the id
        /// of the schedule now assigned.
        /// </summary>
        private async void ExecuteChangeScheduleCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectScheduleMode", SelectScheduleMode.ChangeZoneSchedule);
                    param.Add("siteId", SelectedZone.SiteId);
                    param.Add("zoneId", SelectedZone.Id);
                    param.Add("currentScheduleId", SelectedZone.DirectZoneSetting.ScheduleId);
                    await NavigationService.NavigateAsync("SelectSchedule", param);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex, "ExecuteChangeScheduleCommand", typeof(ZoneOverviewPageViewModel).ToString());
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Recolours the page as the picker moves, but only in edit mode. The parameter must be an
        /// int index; a bad cast is caught and logged.
        /// </summary>
        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                if (InEditTempMode)
                {
                    UpdateBackgroundColourBasedOnTempIndex((int)obj);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteTemperatureChangedCommand", typeof(ZoneOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Only turns edit mode on. Colours and index stay as UpdateDisplay left them until the
        /// picker moves.
        /// </summary>
        private void ExecuteEnterEditModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        InEditTempMode = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteEnterEditModeCommand", typeof(ZoneOverviewPageViewModel).ToString());
                    }
                }
                finally { CanNavigate = true; }
            }
        }

        #region commands

        /// <summary>
        /// Starts a server refresh through ExecuteRefreshZoneCommand.
        /// </summary>
        public ICommand RefreshZoneCommand { get; set; }
        /// <summary>
        /// Cancels temperature editing, or leaves the page when not editing.
        /// </summary>
        public ICommand BackCommand { get; set; }
        public ICommand ApplianceSelectedCommand { get; set; }

        public ICommand EnterEditTempModeCommand { get; set; }
        public ICommand ZoneSettingsCommand { get; set; }

        #endregion commands

        #region properties

        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set { SetProperty(ref _BackgroundColor, value); }
        }

        public Color StartColor
        {
            get { return _StartColor; }
            set { SetProperty(ref _StartColor, value); }
        }

        public Color EndColor
        {
            get { return _EndColor; }
            set { SetProperty(ref _EndColor, value); }
        }

        /// <summary>
        /// Index n holds temperature n + 7; see the constructor.
        /// </summary>
        public List<int> TemperatureList
        {
            get { return _TemperatureList; }
            set { SetProperty(ref _TemperatureList, value); }
        }

        #endregion properties

        #region get & set properties

        /// <summary>
        /// Read by every cache path through SiteId and Id, so it must be set before any command
        /// runs.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _SelectedZone; }
            set { SetProperty(ref _SelectedZone, value); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        public ObservableCollection<DirectAppliance> Appliances
        {
            get { return _Appliances; }
            set { SetProperty(ref _Appliances, value); }
        }

        public DirectAppliance SelectedAppliance
        {
            get { return _SelectedAppliance; }
            set { SetProperty(ref _SelectedAppliance, value); }
        }

        /// <summary>
        /// Also passed to UpdateBackgroundColourBasedOnTempIndex, which turns it into a colour.
        /// </summary>
        public int SelectedTemperatureIndex
        {
            get { return _SelectedTemperatureIndex; }
            set { SetProperty(ref _SelectedTemperatureIndex, value); }
        }

        public bool LockToggleValue
        {
            get { return _LockToggleValue; }
            set
            {
                SetProperty(ref _LockToggleValue, value);
            }
        }

        public bool InEditTempMode
        {
            get { return _InEditTempMode; }
            set { SetProperty(ref _InEditTempMode, value); }
        }

        public bool DisplayModeImage
        {
            get { return _DisplayModeImage; }
            set { SetProperty(ref _DisplayModeImage, value); }
        }

        public bool DisplayScheduleDetails
        {
            get { return _DisplayScheduleDetails; }
            set { SetProperty(ref _DisplayScheduleDetails, value); }
        }

        public bool DisplayOverrideDetails
        {
            get { return _DisplayOverrideDetails; }
            set { SetProperty(ref _DisplayOverrideDetails, value); }
        }

        public string PageSubtitle
        {
            get { return _PageSubtitle; }
            set { SetProperty(ref _PageSubtitle, value); }
        }

        public string NextModeChangeString
        {
            get { return _NextModeChangeString; }
            set { SetProperty(ref _NextModeChangeString, value); }
        }

        public string UntilNextModeChangeString
        {
            get { return _UntilNextModeChangeString; }
            set { SetProperty(ref _UntilNextModeChangeString, value); }
        }

        /// <summary>
        /// Pixel height for the appliance list: 68 per row.
        /// </summary>
        public int ApplianceListHeight
        {
            get { return _ApplianceListHeight; }
            set { SetProperty(ref _ApplianceListHeight, value); }
        }

        public bool InEcoMode
        {
            get { return _InEcoMode; }
            set { SetProperty(ref _InEcoMode, value); }
        }

        public bool InComfortMode
        {
            get { return _InComfortMode; }
            set { SetProperty(ref _InComfortMode, value); }
        }

        public int CurrentModeTemp
        {
            get { return _CurrentModeTemp; }
            set { SetProperty(ref _CurrentModeTemp, value); }
        }

        #endregion get & set properties

        #region constructor

        /// <summary>
        /// Wires each command to its handler and fills TemperatureList with 7 to 30 inclusive, 24
        /// values.
        /// </summary>
        public ZoneOverviewPageViewModel(INavigationService navigationService, IAPIService apiService,
                DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;

            BackCommand = new Command(ExecuteBackCommand);

            RefreshZoneCommand = new Command(ExecuteRefreshZoneCommand);

            EnterEditTempModeCommand = new Command(ExecuteEnterEditModeCommand);

            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);

            OpenOverridePopupCommand = new Command(ExecuteOpenOverridePopupCommand);

            SetTemperatureCommand = new Command(ExecuteSetTemperatureCommand);

            ZoneSettingsCommand = new Command(ExecuteZoneSettingsCommand);

            ChangeScheduleCommand = new Command(ExecuteChangeScheduleCommand);

            OpenApplianceContextCommand = new Command(ExecuteOpenApplianceContextCommand);

            OpenCurrentScheduleCommand = new Command(ExecuteOpenCurrentScheduleCommand);

            OpenOverridePopupFromCurrentOverrideCommand = new Command(ExecuteOpenOverridePopupFromCurrentOverrideCommand);

            ToggleLockCommand = new Command(ExecuteToggleLockCommand);

            // These loop bounds define the range used by every clamp and the index = temperature -
            // 7 mapping.
            for (int i = 7; i <= 30; i++)
            {
                _TemperatureList.Add(i);
            }
        }

        #endregion constructor

        #region private methods

        /// <summary>
        /// When a zone is passed in, the previously selected appliance is cleared, the passed zone
        /// is shown at once and a server refresh starts in the background. Other parameters are
        /// left to OnNavigatedTo. IsRefreshing is cleared in every case.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedAppliance = null;
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    UpdateDisplay();
                    // Not awaited: the page shows the passed zone first and swaps in the server
                    // copy when it arrives.
                    RefreshZoneFromServer();

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(ZoneOverviewPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Handles results from pages and dialogs this page opened. Each key is checked in its own
        /// if, so one return could trigger several steps, in this order: apply an override, reload
        /// the zone from cache, reload appliances from cache, answer a message, act on an appliance
        /// context choice.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    OverridePopupResult res = parameters.GetValue<OverridePopupResult>("overridePopupResult");

                    // Only results from the preselected-mode popup are applied here.
                    if (res.OverridePopupMode == OverridePopupMode.ZoneOverrrideModePreselected)
                    {
                        await ApplyZoneOverride(res.Mode, res.OverrideDateTo);
                    }
                }

                if (parameters.ContainsKey("returningFromSchedulePeriods"))
                {
                    if (parameters.GetValue<bool>("returningFromSchedulePeriods"))
                    {
                        await RefreshZoneFromCache();
                    }
                }

                if (parameters.ContainsKey("refreshAppliances"))
                {
                    if (parameters.GetValue<bool>("refreshAppliances"))
                    {
                        await RefreshAppliancesFromCache();
                    }
                }

                if (parameters.ContainsKey("message"))
                {
                    DialogMessage message = parameters.GetValue<DialogMessage>("message");
                    string result = message.Result;

                    // delete appliance
                    if (message.Title == _dialogMessages.DeleteAppliance_Confirmation.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button1":

                                break;

                            case "Button2":
                                try
                                {
                                    CanNavigate = false;
                                    await RemoveAppliance(SelectedAppliance);
                                }
                                finally { CanNavigate = true; }
                                break;
                        }
                    }
                }

                if (parameters.ContainsKey("applianceContextResult"))
                {
                    // Skipped when no appliance is recorded, for example after OnNavigatingTo has
                    // cleared it.
                    if (SelectedAppliance != null)
                    {
                        ApplianceContextResultCodes applianceContextResult = parameters.GetValue<ApplianceContextResultCodes>("applianceContextResult");
                        switch (applianceContextResult)
                        {
                            case ApplianceContextResultCodes.Rename:
                                NavigationParameters renameParams = new NavigationParameters();
                                renameParams.Add("selectedAppliance", SelectedAppliance.Clone());
                                renameParams.Add("siteId", SelectedZone.SiteId);
                                await NavigationService.NavigateAsync("RenameAppliance", renameParams);
                                break;

                            case ApplianceContextResultCodes.ChangeWiFiConnection:

                                // The edit request is put in the in-memory cache under
                                // "AddApplianceRequest" before navigating, since the BLE page is
                                // given only pageType and siteId. The final true is Prism's
                                // useModalNavigation, so that page opens modally.
                                await BlobCache.InMemory.InsertObject<AddApplianceRequest>("AddApplianceRequest",
                                new AddApplianceRequest
                                {
                                    TakeOwnershipFromCurrentPrimaryUser = false,
                                    ApplianceFriendlyName = SelectedAppliance.FriendlyName,
                                    BLEIdentifier = SelectedAppliance.BLEIdentifier,
                                    Id = SelectedAppliance.Id,
                                    SecurityCode = SelectedAppliance.SecurityCode,
                                    ZoneId = SelectedAppliance.ZoneId,
                                    SiteId = SelectedZone.SiteId,
                                    ProductModelName = SelectedAppliance.ProductModelName
                                });

                                NavigationParameters param = new NavigationParameters();
                                param.Add("pageType", AddEditApplianceBLEPageType.EditAppliance);
                                param.Add("siteId", SelectedZone.SiteId);
                                await NavigationService.NavigateAsync("AddEditApplianceBLE", param, true);
                                break;

                            case ApplianceContextResultCodes.MoveToAnotherZone:
                                NavigationParameters selectZoneParam = new NavigationParameters();
                                selectZoneParam.Add("siteId", SelectedZone.SiteId);
                                selectZoneParam.Add("selectZoneMode", SelectZoneMode.MoveSingleAppliance);
                                // A one-item id list in MoveSingleAppliance mode; currentZoneId
                                // goes along with it.
                                selectZoneParam.Add("selectedAppliances", new List<string>() {
                                    SelectedAppliance.Id

                                });

                                selectZoneParam.Add("currentZoneId", SelectedZone.Id);
                                await NavigationService.NavigateAsync("SelectZone", selectZoneParam, true);
                                break;

                            case ApplianceContextResultCodes.DeleteFromSite:

                                // Only shows the confirmation; the deletion happens when the
                                // answer returns through the message branch above.
                                await ShowDialogMessage(_dialogMessages.DeleteAppliance_Confirmation, false);

                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // IsRefreshing is cleared on the main thread here and again in finally.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
                Logger.LogException(ex, "OnNavigatedTo", typeof(ZoneOverviewPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Works on SelectedAppliance while a loading dialog is shown. It deletes the appliance
        /// through the API, removes it from the cached zone's DirectAppliances, writes the list
        /// back and rebuilds Appliances from the cache. The cache is touched only after the API
        /// call returns, so a failed delete leaves it unchanged and goes to HandleError with the
        /// delete error message. The dialog closes when the using block ends, on success or
        /// failure.
        /// </summary>
        private async Task RemoveAppliance(DirectAppliance applianceToRemove)
        {
            try
            {
                if (SelectedAppliance != null)
                {
                    using (var dialog = _dialogs.Loading(LanguageResources.Deleting))
                    {
                        // The request body carries only the appliance id.
                        var param = new DirectApplianceParameter
                        {
                            SiteId = SelectedZone.SiteId,
                            Id = SelectedAppliance.Id,
                            DirectAppliance = new DirectAppliance { Id = SelectedAppliance.Id }
                        };

                        Logger.LogEvent("Calling API to delete appliance from zone", "RemoveAppliance", typeof(ZoneOverviewPageViewModel).ToString());
                        await _apiService.DeleteAppliance(param);

                        Logger.LogEvent("Appliance removed from zone - updating cache", "RemoveAppliance", typeof(ZoneOverviewPageViewModel).ToString());

                        // remove from cache
                        List<DirectZone> matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));
                        DirectZone zoneInCache = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);

                        zoneInCache.DirectAppliances = zoneInCache.DirectAppliances.Where(x => x.Id != SelectedAppliance.Id).ToList();

                        await BlobCache.LocalMachine.InsertObject<List<DirectZone>>("Zones" + SelectedZone.SiteId, matchingZoneList);

                        await RefreshAppliancesFromCache();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "RemoveAppliance", typeof(ZoneOverviewPageViewModel).ToString(), _dialogMessages.DeleteAppliance_Error, SelectedZone.SiteId);
            }
        }

        /// <summary>
        /// Fire-and-forget fetch of the zone from the cloud. The new zone is assigned on the main
        /// thread and UpdateDisplay runs right after it there, so the values it computes come from
        /// the returned zone.
        /// </summary>
        private void RefreshZoneFromServer()
        {
            // StartNew with an async lambda hands back control at the lambda's first await, and
            // the result is discarded, so exceptions are handled inside by HandleError. The ids
            // are read from SelectedZone on the background thread.
            var unused = Task.Factory.StartNew(async () =>
            {
                try
                {
                    Logger.LogEvent("Calling API to refresh zone info", "RefreshZoneFromServer", typeof(ZoneOverviewPageViewModel).ToString());

                    DirectZone zoneReturned = await _apiService.GetZone(SelectedZone.SiteId, SelectedZone.Id);

                    Logger.LogEvent("Zone returned from cloud -updating display", "RefreshZoneFromServer", typeof(ZoneOverviewPageViewModel).ToString());

                    // A null result leaves the current display untouched.
                    if (zoneReturned != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SelectedZone = zoneReturned;
                            UpdateDisplay();
                        });
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "RefreshZoneFromServer", "ZoneOverviewPageViewModel", null, SelectedZone.SiteId);
                }
            });
        }

        /// <summary>
        /// Replaces SelectedZone with the matching zone from the cache and redraws. If the cache
        /// read fails or holds no such zone, nothing changes.
        /// </summary>
        private async Task RefreshZoneFromCache()
        {
            try
            {
                List<DirectZone> matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));

                DirectZone matchingZone = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                if (matchingZone != null)
                {
                    SelectedZone = matchingZone;
                    UpdateDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RefreshAppliancesFromCache", typeof(ZoneOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Rebuilds Appliances from the cached zone, sorted by FriendlyName, and gives SelectedZone
        /// the same sorted list so a later UpdateDisplay shows the same entries. A null list in the
        /// cache becomes empty in both places. If the zone is not in the cache, Appliances keeps
        /// its earlier content and only the height is recomputed.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            try
            {
                List<DirectZone> matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));

                DirectZone matchingZone = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                if (matchingZone != null)
                {
                    if (matchingZone.DirectAppliances != null)
                    {
                        var orderdAppliances = matchingZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                        Appliances = new ObservableCollection<DirectAppliance>(orderdAppliances);
                        SelectedZone.DirectAppliances = orderdAppliances;
                    }
                    else
                    {
                        Appliances = new ObservableCollection<DirectAppliance>();
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }
                }
                // 68 per row: three appliances give 204.
                ApplianceListHeight = Appliances.Count * 68;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RefreshAppliancesFromCache", typeof(ZoneOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Derives every display property from SelectedZone.DirectZoneSetting. Timer follows the
        /// schedule's current period: Away, Eco, Comfort or Shutdown. The Now, Constant and Timed
        /// variants of Away, Comfort and Eco are overrides with the same values, and Comfort and
        /// Eco also show override details. Locals are computed on the calling thread and assigned
        /// together on the main thread. Example: ComfortTimed with ComfortTemp 21 gives temp 21,
        /// index 14, InComfortMode true and the comfort subtitle.
        /// </summary>
        private void UpdateDisplay()
        {
            // Stays 0 for Shutdown, a null setting or an unmatched mode; the clamp below turns 0
            // into 7 at index 0.
            int temp = 0;

            DirectZoneSetting zoneSetting = SelectedZone.DirectZoneSetting;
            string pageSubtitle = string.Empty;
            bool displayOverrideDetails = false;
            bool displayModeImageRatherThanTemp = false;
            bool displayScheduleDetails = false;
            string nextModeChangeString = String.Empty;
            string untilNextModeChangeString = string.Empty;
            bool inEcoMode = false;
            bool inComfortMode = false;

            if (zoneSetting != null)
            {
                nextModeChangeString = zoneSetting.NextPeriodString;
                // Built from NextPeriodString; replaced below for constant overrides.
                untilNextModeChangeString = String.Format("{0} {1}", LanguageResources.Until, nextModeChangeString);

                switch (zoneSetting.CurrentMode)
                {
                    case (short)ApplianceMode.Timer:
                        displayScheduleDetails = true;
                        // A Timer zone with no schedule or no current period keeps every default
                        // except the schedule details flag.
                        DirectSchedulePeriod currentSchedulePeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentSchedulePeriod != null)
                        {
                            switch (currentSchedulePeriod.Mode)
                            {
                                case (short)ScheduleMode.Away:
                                    temp = 7;
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                                    break;

                                case (short)ScheduleMode.Eco:
                                    temp = zoneSetting.EcoTemp;
                                    pageSubtitle = LanguageResources.SelectTheEcoTemperature;
                                    inEcoMode = true;
                                    break;

                                case (short)ScheduleMode.Comfort:
                                    temp = zoneSetting.ComfortTemp;
                                    pageSubtitle = LanguageResources.SelectTheComfortTemperature;
                                    inComfortMode = true;
                                    break;

                                case (short)ScheduleMode.Shutdown:
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = LanguageResources.ProductsAreSwitchedOff;
                                    break;
                            }
                        }
                        break;
                    case (short)ApplianceMode.AwayNow:
                    case (short)ApplianceMode.AwayConstant:
                    case (short)ApplianceMode.AwayTimed:
                        temp = 7;
                        displayModeImageRatherThanTemp = true;
                        pageSubtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                        break;

                    case (short)ApplianceMode.ComfortNow:
                    case (short)ApplianceMode.ComfortConstant:
                    case (short)ApplianceMode.ComfortTimed:
                        temp = zoneSetting.ComfortTemp;
                        pageSubtitle = LanguageResources.SelectTheComfortTemperature;
                        displayOverrideDetails = true;
                        inComfortMode = true;
                        break;

                    case (short)ApplianceMode.EcoNow:
                    case (short)ApplianceMode.EcoConstant:
                    case (short)ApplianceMode.EcoTimed:
                        temp = zoneSetting.EcoTemp;
                        pageSubtitle = LanguageResources.SelectTheEcoTemperature;
                        displayOverrideDetails = true;
                        inEcoMode = true;
                        break;
                }

                // Constant overrides have no next change, so both strings show Continuous instead
                // of the period text.
                if (zoneSetting.CurrentMode == (short)ApplianceMode.EcoConstant
                    || zoneSetting.CurrentMode == (short)ApplianceMode.ComfortConstant
                    || zoneSetting.CurrentMode == (short)ApplianceMode.AwayConstant)
                {
                    nextModeChangeString = LanguageResources.Continuous;
                    untilNextModeChangeString = LanguageResources.Continuous;
                }
            }

            // The queued block reads SelectedZone when it runs, not when it was queued.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A null appliance list shows as an empty one.
                Appliances = new ObservableCollection<DirectAppliance>(
                (SelectedZone.DirectAppliances ?? new List<DirectAppliance>()).OrderBy(x => x.FriendlyName)
                .ToList());

                ApplianceListHeight = Appliances.Count * 68;

                // The clamp into 7..30 ensures the lookup below finds the value; Away's 7 stays at
                // index 0.
                if (temp < TemperatureList[0])
                    temp = TemperatureList[0];

                if (temp > TemperatureList[TemperatureList.Count - 1])
                    temp = TemperatureList[TemperatureList.Count - 1];

                SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == temp));
                DisplayModeImage = displayModeImageRatherThanTemp;

                DisplayOverrideDetails = displayOverrideDetails;
                PageSubtitle = pageSubtitle;

                DisplayScheduleDetails = displayScheduleDetails;

                NextModeChangeString = nextModeChangeString;
                UntilNextModeChangeString = untilNextModeChangeString;
                // InEcoMode and InComfortMode are set before the recolour call, which reads them
                // to choose between temperature colours and the neutral background.
                InEcoMode = inEcoMode;
                InComfortMode = inComfortMode;
                CurrentModeTemp = temp;

                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
            });
        }

        /// <summary>
        /// Shows a toast when any appliance in SelectedZone reports not connected: the singular
        /// message for one, the formatted count for more. The count is a nullable int, so with a
        /// null zone or appliance list the comparison with 0 is false and nothing is shown. Errors
        /// are logged, not shown.
        /// </summary>
        private void ShowToastForConnectionState()
        {
            try
            {
                var notConnectedCount = SelectedZone?.DirectAppliances?.Where(a => !a.IsConnected).Count();

                if (notConnectedCount > 0)
                {
                    ShowToastMessage(
                        notConnectedCount == 1 ? LanguageResources.HeaterIsOffline : String.Format(LanguageResources.XHeatersAreOffline, notConnectedCount),
                        5000,
                        "ic_small_danger_white");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ShowToastForConnectionState", typeof(SiteOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// In eco or comfort mode, the background comes from Constants.TemperatureColourList at the
        /// picker index, clamped to the last entry for larger indexes, and the gradient takes fixed
        /// ends. Otherwise all three colours return to the neutral default.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            if (InEcoMode || InComfortMode)
            {
                StartColor = Color.FromHex("#FF2D0861");
                EndColor = Color.FromHex("#102D0861");

                if (tempIndex >= Constants.TemperatureColourList.Count)
                    tempIndex = Constants.TemperatureColourList.Count - 1;

                BackgroundColor = Color.FromHex(Constants.TemperatureColourList[tempIndex]);
            }
            else
            {
                BackgroundColor = Color.FromHex("#FF2F3F51");
                StartColor = Color.FromHex("#FF2F3F51");
                EndColor = Color.FromHex("#FF2F3F51");
            }
        }

        /// <summary>
        /// Starts a background server refresh. That refresh is not awaited, so finally clears
        /// IsRefreshing right after it starts, not when the zone arrives.
        /// </summary>
        public void ExecuteRefreshZoneCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                RefreshZoneFromServer();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
                Logger.LogException(ex, "ExecuteRefreshZoneCommand", typeof(ZoneOverviewPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Applies the lock switch. Nothing happens when the requested value equals
        /// IsApplianceChildLocked. Otherwise the value maps to ChildLock or NotLocked and is
        /// written into the cached zone under a Saving dialog. SelectedZone then takes the cached
        /// copy and the API call is fired in the background. The dialog closes at the end of the
        /// using block, before the API call completes. If the local part throws, the switch is set
        /// to the opposite of the requested value and the error is handled.
        /// </summary>
        private async void ExecuteToggleLockCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    bool newValue = (bool)obj;

                    if (SelectedZone.DirectZoneSetting.IsApplianceChildLocked != newValue)
                    {
                        short lockStatus = newValue ? (short)ELockStatus.ChildLock : (short)ELockStatus.NotLocked;

                        using (IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving))
                        {
                            // now update the cache with the new setting
                            var matchingZoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>("Zones" + SelectedZone.SiteId).Catch(Observable.Return(new List<DirectZone>()));

                            if (matchingZoneList != null)
                            {
                                DirectZone matchingZone = matchingZoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                                if (matchingZone != null)
                                {
                                    if (matchingZone.DirectZoneSetting != null)
                                    {
                                        matchingZone.DirectZoneSetting.LockStatus = lockStatus;
                                    }
                                    await BlobCache.LocalMachine.InsertObject<List<DirectZone>>("Zones" + SelectedZone.SiteId, matchingZoneList);

                                    SelectedZone = matchingZone;
                                }
                            }
                            var unused = Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    Logger.LogEvent(String.Format("Calling API to update lock status of zone {0} to {1}", SelectedZone.Id, newValue)
                                        , "ExecuteToggleLockCommand", typeof(ZoneOverviewPageViewModel).ToString());

                                    DirectApplianceCommandResponse response = await _apiService.UpdateZoneLock(
                                        new UpdateZoneLockRequest
                                        {
                                            SiteId = SelectedZone.SiteId,
                                            ZoneId = SelectedZone.Id,
                                            LockStatus = lockStatus
                                        }
                                        );

                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                                }
                                catch (Exception ex)
                                {
                                    HandleError(ex, "ExecuteToggleLockCommand", "ZoneOverviewPageViewModel", null, SelectedZone.SiteId);
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Sets the bound switch to the opposite of the value that was requested.
                    LockToggleValue = !(bool)obj;
                    HandleError(ex, "ExecuteToggleLockCommand", "ZoneOverviewPageViewModel");
                }
                finally { CanNavigate = true; }
            }
        }

        #endregion private methods

        #region lifecycle methods

        /// <summary>
        /// Refetches the zone from the server each time the app resumes; errors go to HandleError.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            try
            {
                RefreshZoneFromServer();
            }
            catch (Exception ex)
            {
                HandleError(ex, "OnResume", "ZoneOverviewPageViewModel");
            }
        }

        #endregion lifecycle methods
    }
}
