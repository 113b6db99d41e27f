using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Xamarin.Forms;
using Akavache;
using System.Reactive.Linq;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Constants = ElraLor.Common.Constants;

namespace ElraLor.ViewModels
{
	/// <summary>
	/// Lists the products of one zone, read from the local cache, so several can be chosen and sent
	/// to the zone picker.
	/// </summary>
	public class MoveAppliancesPageViewModel : BaseViewModel
	{
		private IAPIService _apiService;

		public ICommand ApplianceSelectedCommand { get; set; }
		public ICommand SelectZoneCommand { get; set; }
		public ICommand NavigateBackToZoneCommand { get; set; }
		public ICommand RefreshApplaincesCommand { get; set; }

		private bool _IsRefreshing;
		public bool IsRefreshing
		{
			get { return _IsRefreshing; }
			set { SetProperty(ref _IsRefreshing, value); }
		}

		private DirectZone _CurrentZone;
		public DirectZone CurrentZone
		{
			get { return _CurrentZone; }	
			set { SetProperty(ref _CurrentZone, value); }
		}

		private ObservableCollection<DirectAppliance> _Appliances;
		public ObservableCollection<DirectAppliance> Appliances
		{
			get { return _Appliances; }
			set { SetProperty(ref _Appliances, value); }
		}

		private List<string> _AppliancesSelected = new List<string>();
		public List<string> AppliancesSelected
		{
			get { return _AppliancesSelected; }
			set { SetProperty(ref _AppliancesSelected, value); }
		}

		private bool _ShowTitle;
		public bool ShowTitle
		{
			get { return _ShowTitle; }
			set { SetProperty(ref _ShowTitle, value); }
		}

		private bool _HasNoAppliances;
		public bool HasNoAppliances
		{
			get { return _HasNoAppliances; }
			set { SetProperty(ref _HasNoAppliances, value); }
		}
				
		public MoveAppliancesPageViewModel(INavigationService navigationService, IAPIService apiService)
			: base(navigationService)
		{
			_apiService = apiService;

			ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
			SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
			NavigateBackToZoneCommand = new Command(ExecuteNavigateBackToZoneCommand);
			RefreshApplaincesCommand = new Command(ExecuteRefreshApplaincesCommand);
		}

		/// <summary>
		/// When the success page closes, it returns here with "goBack" set to true, so this page
		/// pops itself as well and asks the zone page beneath to refresh its products.
		/// </summary>
		public async override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			if (parameters.ContainsKey("goBack"))
			{
				if (parameters.GetValue<bool>("goBack"))
				{
					var param = new NavigationParameters();
					param.Add("refreshAppliances", true);

					await NavigationService.GoBackAsync(param); 
				}
			}
		}

		/// <summary>
		/// This calls the base OnNavigatedTo, not OnNavigatingTo. Parameters without "currentZone"
		/// leave the zone and the list as they were.
		/// </summary>
		public async override void OnNavigatingTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			
			try
			{
				if (parameters.ContainsKey("currentZone"))
				{
					CurrentZone = parameters.GetValue<DirectZone>("currentZone");

					// The selection is only cleared after the list is rebuilt, and the new
					// DirectAppliance objects come from the cache, so a stale selection cannot
					// stay tied to items that are no longer shown.
					await RefreshAppliancesFromCache();

					// Reset
					AppliancesSelected = new List<string>();
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(OnNavigatingTo), typeof(MoveAppliancesPageViewModel).ToString());
			}
		}

		private async void ExecuteRefreshApplaincesCommand(object obj)
		{
			IsRefreshing = true;
			await RefreshAppliancesFromCache();
			IsRefreshing = false;
		}

		/// <summary>
		/// The cache key is "Zones" followed by the site id. If the key is missing or the read
		/// fails, the Catch yields an empty list, so the page shows "no appliances" instead of
		/// throwing.
		/// </summary>
		private async Task RefreshAppliancesFromCache()
		{
			try
			{
				var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", CurrentZone.SiteId)).Catch(Observable.Return(new List<DirectZone>()));

				var z = zones.FirstOrDefault(x => x.Id == CurrentZone.Id);

				if (z?.DirectAppliances != null)
				{					
					// Products are sorted by friendly name so their order stays the same on every
					// refresh.
					var appliances = z.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();

					ShowTitle = appliances.Count > 0;

					Appliances = new ObservableCollection<DirectAppliance>(appliances);
				}
				else
				{
					// No appliances
					ShowTitle = false;

					Appliances = new ObservableCollection<DirectAppliance>();
				}

				// This is set after both branches so that it always matches the collection that is
				// now bound.
				HasNoAppliances = Appliances.Count < 1;
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(RefreshAppliancesFromCache), typeof(MoveAppliancesPageViewModel).ToString());
			}
		}
				
		public override void Destroy()
		{
		}

		/// <summary>
		/// Toggles the item's IsSelected flag and keeps AppliancesSelected in step with it. A null
		/// or non-appliance argument is ignored only when the cast gives null; any other type
		/// throws.
		/// </summary>
		public void ExecuteApplianceSelectedCommand(object obj)
		{
			var directAppliance = (DirectAppliance)obj;

			if (directAppliance != null)
			{
				// If it's already selected, unselect it.
				if (directAppliance.IsSelected)
				{
					directAppliance.IsSelected = false;

					// Remove it from the selected list
					if (AppliancesSelected.Contains(directAppliance.Id))
						AppliancesSelected.Remove(directAppliance.Id);
				}
				else
				{
					directAppliance.IsSelected = true;

					// Add it to the selected list
					AppliancesSelected.Add(directAppliance.Id);
				}
			}
		}

		/// <summary>
		/// CanNavigate is cleared during the await so that repeated taps cannot push SelectZone
		/// twice. It is restored in finally even when navigation fails.
		/// </summary>
		public async void ExecuteSelectZoneCommand(object obj)
		{
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					// Navigate to select zone page
					if (AppliancesSelected.Count > 0)
					{
						var param = new NavigationParameters();
						param.Add("selectZoneMode", Constants.SelectZoneMode.MoveMultipleAppliances);
						// The same list instance is passed, not a copy.
						param.Add("selectedAppliances", AppliancesSelected);
						param.Add("siteId", CurrentZone.SiteId);
						param.Add("currentZoneId", CurrentZone.Id);

						await NavigationService.NavigateAsync("SelectZone", param);
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(ExecuteSelectZoneCommand), typeof(MoveAppliancesPageViewModel).ToString());
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}

		public async void ExecuteNavigateBackToZoneCommand()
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
					Logger.LogException(ex, nameof(ExecuteNavigateBackToZoneCommand), typeof(MoveAppliancesPageViewModel).ToString());
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}
	}
}
