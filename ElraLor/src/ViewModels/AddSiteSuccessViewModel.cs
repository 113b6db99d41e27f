/*
 * Backs the page shown after a site is added, offering to add a product to that site or to close.
 * OnNavigatingTo preloads the check-mark image and records the site id. OnNavigatedTo records it
 * again and reads the site's cached zones to note whether any zones or appliances already exist.
 * Both commands use the CanNavigate flag as a guard and pass the stored site id on to the next
 * page.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Akavache;
using ElraLor.Resx;
using Acr.UserDialogs;
using System.Reactive.Linq;
using FFImageLoading;

namespace ElraLor.ViewModels
{
    public class AddSiteSuccessViewModel : BaseViewModel
    {
        public ICommand AddProductCommand { get; set; }
        public ICommand CloseCommand { get; set; }

        private Guid _SiteId { get; set; }

        /// <summary>
        /// Set in OnNavigatedTo from the zones cache; both stay false when no siteId parameter is
        /// passed.
        /// </summary>
        private bool _HasZonesAlready { get; set; } = false;
        private bool _HasAppliancesAlready { get; set; } = false;

        public AddSiteSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {

            AddProductCommand = new Command(ExecuteAddProductCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                this._SiteId = parameters.GetValue<Guid>("siteId");
                try
                {
                    // The cache key is formatted with the site id, so each site has its own zone
                    // list; a failed read yields an empty list and a null one is replaced on the
                    // next line.
                    var zoneRes = await (Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format(ElraLor.Common.Constants.CacheKeys.ZonesInSite, this._SiteId))).Catch(Observable.Return(new List<DirectZone>())).GetAwaiter();
                    var zones = zoneRes ?? new List<DirectZone>();

                    this._HasZonesAlready = zones.Count > 0;
                    // Any other exception here, such as from reading a zone's appliance list, is
                    // swallowed and leaves the flags as already set.
                    this._HasAppliancesAlready = zones.Any(x => x.DirectAppliances.Count > 0);
                }
                catch { }
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                //preload the image
                var imageService = ImageService.Instance;
                // The image is loaded and preloaded before the page appears; a failure is only
                // logged and does not stop the site id from being read below.
                if (imageService != null)
                {
                    var checkMarkImage = imageService.LoadCompiledResource("temp_circle");
                    if (checkMarkImage != null)
                    {
                        checkMarkImage.Preload();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(AddSiteSuccessViewModel).ToString(), "");
            }

            if (parameters.ContainsKey("siteId"))
            {
                this._SiteId = parameters.GetValue<Guid>("siteId");
            }

        }

        #region Command actions

        private async void ExecuteAddProductCommand(object obj)
        {

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Only the site id is passed, so the appliance verification page works on this
                    // page's site.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "siteId", this._SiteId }                        
                    };

                    await NavigationService.NavigateAsync($"AddApplianceVerifyPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddProductCommand), typeof(AddSiteSuccessViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteCloseCommand(object obj)
        {
            //go back to root (or overview)


            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The navigation is queued onto the main thread, so the try block returns at
                    // once and the finally resets CanNavigate before GoBackToRootOrOverview runs;
                    // exceptions thrown inside the queued lambda are not caught here.
                    Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(this._SiteId, false, true));

                    

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddSiteSuccessViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        #endregion
    }
}
