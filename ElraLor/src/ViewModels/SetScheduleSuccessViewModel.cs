/*
 * Builds the confirmation text shown after a schedule has been applied, using navigation
 * parameters, and returns the user to the schedules tab when closed. OnNavigatingTo preloads an
 * image, quotes the schedule name, joins the list of target names and formats both into
 * DetailedMessage. CloseCommand then navigates with an absolute URI, which replaces the navigation
 * stack rather than pushing onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ElraLor.Common.Utils;
using FFImageLoading;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class SetScheduleSuccessViewModel : BaseViewModel
    {
        public ICommand CloseCommand { get; set; }

        private string _DetailedMessage;
        public string DetailedMessage
        {
            get { return _DetailedMessage; }
            set { SetProperty(ref _DetailedMessage, value); }
        }

        string _ScheduleName { get; set; }
        string _ZoneNames { get; set; }


        public SetScheduleSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                //Preload the images used on the success page
                try
                {
                    ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                }
                catch (Exception ex) { Logger.LogException(ex, "Error preloading images", typeof(SetScheduleSuccessViewModel).ToString(), ""); }

                // Without "scheduleName", DetailedMessage is left unchanged and no names are read
                // at all.
                if (parameters.ContainsKey("scheduleName"))
                {
                    _ScheduleName = $"'{parameters.GetValue<string>("scheduleName")}'";

                    // CopyScheduleSuccess shares this view model; SelectSchedule passes the
                    // overwritten schedules' names as "scheduleNames" instead of "zoneNames".
                    var namesKey = parameters.ContainsKey("zoneNames") ? "zoneNames" : "scheduleNames";
                    if (parameters.ContainsKey(namesKey))
                    {
                        var zones = parameters.GetValue<List<String>>(namesKey);

                        // All names but the last are joined with commas and "&" goes before the
                        // last: ["A","B","C"] gives "A, B & C" and ["A"] gives "A". An empty list
                        // leaves _ZoneNames null through FirstOrDefault.
                        if (zones.Count > 1)
                            _ZoneNames = String.Join(", ", zones.ToArray(), 0, zones.Count - 1) + " & " + zones.LastOrDefault();
                        else
                            _ZoneNames = zones.FirstOrDefault();
                    }

                    // When neither names key is present, _ZoneNames keeps its previous value (null
                    // on first use), which String.Format renders as empty text.
                    DetailedMessage = String.Format(Resx.LanguageResources.ScheduleAppliedDetail, _ScheduleName, _ZoneNames);
                }
            }
            catch (Exception ex) { Logger.LogException(ex, "OnNavigatingTo", typeof(SetScheduleSuccessViewModel).ToString(), ""); }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            // CanNavigate blocks repeated taps while navigation runs, and finally re-enables it
            // even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SchedulesList");
                }
                catch (Exception ex) { Logger.LogException(ex, "ExecuteCloseCommand", typeof(SetScheduleSuccessViewModel).ToString(), ""); }
                finally { CanNavigate = true; }
            }
        }


    }
}
