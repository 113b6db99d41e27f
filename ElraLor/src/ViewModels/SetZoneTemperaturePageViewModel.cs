/*
 * Lets the user pick a comfort or eco temperature for one heating zone, send it to the API, and
 * write it back into the locally cached zone list. Navigation hands in the zone and the mode.
 * OnNavigatingTo fills the labels, the picker index and the background colour, and OnNavigatedTo
 * recomputes the index. The picker works on indices into TemperatureList (7 to 30), and
 * SetTemperatureCommand turns the index back into a degree value. The mode field chooses the API
 * call, the cached field that is patched and the help link. The back, help and set commands share
 * the CanNavigate flag, so further taps are ignored while one of them is running.
 */
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class SetZoneTemperaturePageViewModel : BaseViewModel
    {
        public SetZoneTemperaturePageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
                        
            BackCommand = new Command(ExecuteBackCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            SetTemperatureCommand = new Command(ExecuteSetTemperatureCommand);
            HelpLinkCommand = new Command(ExecuteHelpLinkCommand);

            // Fills the picker values 7 to 30 in order, so index i holds i + 7; for example, index
            // 14 is 21 degrees. SetTempIndexBasedOnSelectedTempValue, the set command and the
            // colour lookup all rely on this order.
            for (int i = 7; i <= 30; i++)
            {
                TemperatureList.Add(i);
            }

        }

        private void ExecuteHelpLinkCommand(object obj)
        {
            // The CanNavigate check keeps a repeated tap from opening the link twice while the
            // first call runs, and the finally block restores the flag even when opening fails.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    string url = "";

                    if (_UpdateTemperatureMode == UpdateTemperatureMode.Eco)
                    {
                        url = "https://support.example/faq/";
                    }
                    else
                    {
                        url = "https://support.example/faq/";
                    }

                    Device.OpenUri(new Uri(url));

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteHelpLinkCommand), typeof(SetZoneTemperaturePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSetTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Converts the picker index back to degrees, so index 14 gives 21. An index
                    // outside 0 to 23 throws and is handled by HandleError below.
                    int temperature = TemperatureList[SelectedTemperatureIndex];

                    // Without internet access nothing is sent, the cache is left untouched, and
                    // only an alert is shown.
                    if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The loading dialog stays up through the API call, the cache update and
                        // the navigation back. It closes when the using block ends, including when
                        // an exception is thrown.
                        using (var loading = _dialogs.Loading(LanguageResources.Saving))
                        {
                            DirectApplianceCommandResponse commandResponse;
                            // Only Eco goes to the eco endpoint; Comfort and any other mode value
                            // use the comfort endpoint.
                            if (_UpdateTemperatureMode == UpdateTemperatureMode.Eco)
                            {
                                Logger.LogEvent("Calling API to update zone eco temperature", nameof(ExecuteSetTemperatureCommand), typeof(SetZoneTemperaturePageViewModel).ToString());

                                UpdateZoneTempRequest request = new UpdateZoneTempRequest
                                {
                                    SiteId = SelectedZone.SiteId,
                                    ZoneId = SelectedZone.Id,
                                    NewTemperature = (short)temperature
                                };

                                commandResponse = await _apiService.UpdateZoneEcoTemperature(request);
                            }
                            else
                            {
                                Logger.LogEvent("Calling API to update zone comfort temperature", nameof(ExecuteSetTemperatureCommand), typeof(SetZoneTemperaturePageViewModel).ToString());

                                UpdateZoneTempRequest request = new UpdateZoneTempRequest
                                {
                                    SiteId = SelectedZone.SiteId,
                                    ZoneId = SelectedZone.Id,
                                    NewTemperature = (short)temperature
                                };

                                commandResponse = await _apiService.UpdateZoneComfortTemperature(request);
                            }

                            // Reads the site's cached zone list under the key Zones followed by
                            // the site id. A missing key or a failed read is caught and yields an
                            // empty list, so the cache update is skipped but navigation back still
                            // happens.
                            List<DirectZone> cachedZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                            if (cachedZones != null)
                            {
                                var cachedZone = cachedZones.FirstOrDefault(x => x.Id == SelectedZone.Id);

                                // The cache is only written when the zone is found. Its
                                // DirectZoneSetting is patched in place inside the list, and then
                                // the whole list is stored again under the same key.
                                if (cachedZone != null)
                                {
                                    if (cachedZone.DirectZoneSetting != null)
                                    {
                                        // Unlike the API branch above, a mode other than Eco or
                                        // Comfort changes neither field here.
                                        if (_UpdateTemperatureMode == UpdateTemperatureMode.Eco)
                                            cachedZone.DirectZoneSetting.EcoTemp = (short)temperature;
                                        else if (_UpdateTemperatureMode == UpdateTemperatureMode.Comfort)
                                            cachedZone.DirectZoneSetting.ComfortTemp = (short)temperature;
                                    }
                                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", cachedZones);
                                }

                                // The previous page receives the zone taken from the cache, not
                                // SelectedZone. When the zone is not in the cache, the value
                                // passed is null.
                                NavigationParameters param = new NavigationParameters
                                    {
                                        { "selectedZone", cachedZone }
                                    };

                                await NavigationService.GoBackAsync(param);
                            }

                        }
                    }
                    else
                    {
                        _dialogs.Alert(LanguageResources.NoInternetNoCommand, LanguageResources.StoveIsUnreachable);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the API call, the cache or the navigation are reported with
                    // the change-temperature message and the zone's site id.
                    HandleError(ex, nameof(ExecuteSetTemperatureCommand), typeof(SetZoneTemperaturePageViewModel).ToString(), _dialogMessages.ChangeTemperatureError, SelectedZone.SiteId);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteBackCommand(object obj)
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
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(SetZoneTemperaturePageViewModel).ToString());

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {

                // The picker passes the new index as the command parameter. A parameter that is
                // not an int throws InvalidCastException, which is only logged.
                UpdateBackgroundColourBasedOnTempIndex((int)obj);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteTemperatureChangedCommand), typeof(SetZoneTemperaturePageViewModel).ToString());

            }
        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                // Without a selectedZone entry the page keeps whatever state it already had.
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");

                    // Only selectedZone is checked for presence, so callers are expected to send
                    // updateTemperatureMode alongside it.
                    _UpdateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");

                    switch (_UpdateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:
                            Title = LanguageResources.ComfortTemperature;
                            ModeIcon = "ic_small_comfort";
                            ModeName = LanguageResources.comfort;
                            DetailedMessage = LanguageResources.ComfortTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheComfortTemperature;

                            // Keeps the stored temperature only if it is one of the list values;
                            // otherwise FirstOrDefault gives 0, which the index step below clamps
                            // to 7. For example, a stored 21 gives 21 and a stored 35 gives 0.
                            SelectedTemperatureValue = (short)TemperatureList.Where(x => x == SelectedZone.DirectZoneSetting.ComfortTemp).FirstOrDefault();                            

                            break;
                        case UpdateTemperatureMode.Eco:
                            Title = LanguageResources.EcoTemperature;
                            ModeIcon = "ic_small_eco";
                            ModeName = LanguageResources.eco;
                            DetailedMessage = LanguageResources.EcoTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheEcoTemperature;
                            SelectedTemperatureValue = (short)TemperatureList.Where(x => x == SelectedZone.DirectZoneSetting.EcoTemp).FirstOrDefault();  
                            
                            break;
                        // For any other mode the labels and SelectedTemperatureValue keep their
                        // previous values.
                        default:
                            break;
                    }
                                        
                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);

                    // Must run after the index is set, because the colour is chosen by index.
                    UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(SetZoneTemperaturePageViewModel).ToString());
            }
        }

        /// <summary>
        /// Maps a degree value to its picker index and clamps out-of-range values to the ends. For
        /// example, 5 gives index 0 (7 degrees), 31 gives index 23 (30 degrees), and 21 gives index
        /// 14.
        /// </summary>
        private void SetTempIndexBasedOnSelectedTempValue(short value)
        {
            if(value < 7)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(7);
            }
            else if(value > 30)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(30);
            }
            else
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(value);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Repeats the value and index lookup from OnNavigatingTo using the SelectedZone
                // set there, but leaves the labels and background colour unchanged.
                if (parameters.ContainsKey("selectedZone"))
                {                   

                    _UpdateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");

                    switch (_UpdateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:                           

                            SelectedTemperatureValue = (short)TemperatureList.Where(x => x == SelectedZone.DirectZoneSetting.ComfortTemp).FirstOrDefault();

                            break;
                        case UpdateTemperatureMode.Eco:
                            
                            SelectedTemperatureValue = (short)TemperatureList.Where(x => x == SelectedZone.DirectZoneSetting.EcoTemp).FirstOrDefault();

                            break;
                        default:
                            break;
                    }

                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SetZoneTemperaturePageViewModel).ToString());
            }
        }

        /// <summary>
        /// Resets the gradient colours and picks the background from
        /// Constants.TemperatureColourList by picker index. An index past the end uses the last
        /// entry, so a colour list shorter than the temperature list still yields a colour for high
        /// temperatures.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            StartColor = Color.FromHex("#FF2D0861");
            EndColor = Color.FromHex("#102D0861");

            if (tempIndex >= Constants.TemperatureColourList.Count) tempIndex = Constants.TemperatureColourList.Count - 1;

            BackgroundColor = Color.FromHex(Constants.TemperatureColourList[tempIndex]);
        }

        public ICommand TemperatureChangedCommand { get; set; }

        public ICommand HelpLinkCommand { get; set; }

        public ICommand SetTemperatureCommand { get; set; }

        IAPIService _apiService;

        private DialogMessages _dialogMessages;

        /// <summary>
        /// The zone being edited, handed in under selectedZone. Its SiteId and Id identify it both
        /// to the API and within the cached list.
        /// </summary>
        private DirectZone _SelectedZone;
        public DirectZone SelectedZone
        {
            get { return _SelectedZone; }
            set { SetProperty(ref _SelectedZone, value); }
        }


        /// <summary>
        /// Index into TemperatureList that is bound to the picker. The set command reads its degree
        /// value from here, not from SelectedTemperatureValue.
        /// </summary>
        private int _SelectedTemperatureIndex;
        public int SelectedTemperatureIndex
        {
            get { return _SelectedTemperatureIndex; }
            set { SetProperty(ref _SelectedTemperatureIndex, value); }
        }

        /// <summary>
        /// Degree value derived from the zone's settings during navigation; in this class it is
        /// only used to compute SelectedTemperatureIndex.
        /// </summary>
        private short _SelectedTemperatureValue;
        public short SelectedTemperatureValue
        {
            get { return _SelectedTemperatureValue; }
            set { SetProperty(ref _SelectedTemperatureValue, value); }
        }

        public ICommand BackCommand { get; set; }


        private Color _BackgroundColor = Color.FromHex("#FF2F3F51");
        public Color BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
            set
            {
                SetProperty(ref _BackgroundColor, value);
            }
        }

        private Color _StartColor = Color.FromHex("#FF2F3F51");
        public Color StartColor
        {
            get
            {
                return _StartColor;
            }
            set
            {
                SetProperty(ref _StartColor, value);
            }
        }

        private Color _EndColor = Color.FromHex("#FF2F3F51");
        public Color EndColor
        {
            get
            {
                return _EndColor;
            }
            set
            {
                SetProperty(ref _EndColor, value);
            }
        }

        /// <summary>
        /// Filled once in the constructor. Replacing or reordering it would break the
        /// index-to-degree mapping the other methods assume.
        /// </summary>
        private List<int> _TemperatureList = new List<int>();
        public List<int> TemperatureList
        {
            get { return _TemperatureList; }
            set { SetProperty(ref _TemperatureList, value); }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private string _ModeIcon;

        public string ModeIcon
        {
            get { return _ModeIcon; }
            set { SetProperty(ref _ModeIcon, value); }
        }

        private string _ModeName;

        public string ModeName
        {
            get { return _ModeName; }
            set { SetProperty(ref _ModeName, value); }
        }

        private string _DetailedMessage;

        public string DetailedMessage
        {
            get { return _DetailedMessage; }
            set { SetProperty(ref _DetailedMessage, value); }
        }

        private string _PageSubtitle;

        public string PageSubtitle
        {
            get { return _PageSubtitle; }
            set { SetProperty(ref _PageSubtitle, value); }
        }


        /// <summary>
        /// Set from the updateTemperatureMode parameter. It selects the endpoint, the cached field
        /// that is patched, the help link and the page labels.
        /// </summary>
        private UpdateTemperatureMode _UpdateTemperatureMode;

    }
}
