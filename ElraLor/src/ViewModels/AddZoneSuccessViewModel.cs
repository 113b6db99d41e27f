/*
 * Shows the result of adding a zone and decides where the Next button leads. On arrival it reads
 * the site id, the added zone and whether the flow came from adding an appliance. That flag sets
 * the button text and picks the destination. Coming from an appliance, it opens AddApplianceToZone
 * and asks that page to reload from cache; otherwise it returns to the root or the site overview.
 */
using ElraLor.Common.Utils;
using ElraLor.Resx;
using ElraLor.Views;
using FFImageLoading;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddZoneSuccessViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced in OnNavigatingTo once the fromAddAppliance flag is known.
        /// </summary>
        private string _NextButtonText = LanguageResources.NextUppercase;
        private bool _FromAddAppliance = false;
        private Model.DirectZone _ZoneDetails;
        private Guid _SiteId { get; set; }

        public ICommand NextCommand { get; set; }
        public string NextButtonText
        {
            get { return _NextButtonText; }
            set { SetProperty(ref _NextButtonText, value); }
        }
        public Model.DirectZone ZoneDetails
        {
            get { return _ZoneDetails; }
            set { SetProperty(ref _ZoneDetails, value); }
        }

        public AddZoneSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            NextCommand = new Command(ExecuteNextCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Preloads this image so it is ready when the page appears, and does nothing if
                // the service or the resource is null.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                if (parameters.ContainsKey("siteId"))
                {
                    _SiteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("zoneAdded"))
                {
                    ZoneDetails = parameters.GetValue<Model.DirectZone>("zoneAdded");
                    // Inserts "big_" after the third character, so an icon "abcname" becomes
                    // "abcbig_name". An icon shorter than three characters throws. The exception
                    // is logged, and the fromAddAppliance flag and button text below are then left
                    // unset.
                    ZoneDetails.Icon = ZoneDetails.Icon.Insert(3, "big_");
                }

                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _FromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }

                // With fromAddAppliance true the text is NEXT. Otherwise it is DONE, including
                // when the parameter is absent.
                NextButtonText = _FromAddAppliance ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(AddZoneSuccessViewModel).ToString());
            }
        }

        /// <summary>
        /// Follows the same CanNavigate guard as the other pages' commands, re-enabling it in
        /// finally.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_FromAddAppliance)
                    {
                        NavigationParameters param = new NavigationParameters
                        {
                            { "fromZoneSuccess", true },
                            { "loadFromCache", true }
                        };
                        // Opens the page modally without animation, and the parameters tell it
                        // that it was reached from this page and should load from cache.
                        await NavigationService.NavigateAsync(nameof(AddApplianceToZone), param, true, false);
                    }
                    else
                    {
                        // Queued on the main thread and not awaited, so the finally block runs
                        // before the navigation completes.
                        Device.BeginInvokeOnMainThread(
                                        async () => await GoBackToRootOrOverview(_SiteId));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNextCommand), typeof(AddZoneSuccessViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
