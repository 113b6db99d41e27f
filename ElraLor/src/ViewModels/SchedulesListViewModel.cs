/*
 * Shows a tab listing a user's heating schedules, grouped by site, and routes the actions taken on
 * them. When the tab becomes active, the list is first read from the Akavache "Schedules" cache
 * and then fetched again from the API. Each result is grouped on the UI thread into SiteSchedules,
 * with the default schedule pulled out into DefaultSchedule. Tapping a schedule, or picking an
 * action in the context dialog, sets SelectedSchedule first. OnNavigatedTo then reads the dialog
 * results back and acts on that stored selection, so SelectedSchedule must stay set between the
 * two navigations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using ElraLor.Model;
using Akavache;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading.Tasks;
using ElraLor.Common;
using ElraLor.Resx;
using ElraLor.Common.Utils;
using Prism.Navigation;
using ElraLor.Interfaces;
using ElraLor.Common.Constants;
using ElraLor.Configuration;
using Xamarin.Essentials;

namespace ElraLor.ViewModels
{
	public class SchedulesListViewModel : TabBaseViewModel
	{
		private IConfiguration _configuration;
		private IAPIService _apiService;
		private DialogMessages _dialogMessages;

		/// <summary>
		/// Holds the non-default schedules grouped by site name. UpdateListItems replaces the whole
		/// collection each time rather than editing it in place.
		/// </summary>
		private ObservableCollection<Grouping<string, DirectSchedule>> _SiteSchedules;
		public ICommand RefreshSchedulesCommand { get; set; }
		public ICommand AddScheduleCommand { get; set; }
		public ICommand ScheduleSelectedCommand { get; set; }
		public ICommand ShowContextCommand { get; set; }
		public ObservableCollection<Grouping<string, DirectSchedule>> SiteSchedules
		{
			get => _SiteSchedules;
			set => SetProperty(ref _SiteSchedules, value);
		}
		private bool _IsRefreshing;
		public bool IsRefreshing
		{
			get => _IsRefreshing;
			set => SetProperty(ref _IsRefreshing, value);
		}

		private bool _HasNoSchedules;
		public bool HasNoSchedules
		{
			get => _HasNoSchedules;
			set => SetProperty(ref _HasNoSchedules, value);
		}
		private DirectSchedule _SelectedSchedule;
		public DirectSchedule SelectedSchedule
		{
			get { return _SelectedSchedule; }
			set { SetProperty(ref _SelectedSchedule, value); }
		}

		private DirectSchedule _DefaultSchedule;
		public DirectSchedule DefaultSchedule
		{
			get { return _DefaultSchedule; }
			set { SetProperty(ref _DefaultSchedule, value); }
		}

		private bool _HasDefaultSchedule;
		public bool HasDefaultSchedule
		{
			get { return _HasDefaultSchedule; }
			set { SetProperty(ref _HasDefaultSchedule, value); }
		}

		/// <summary>
		/// Both activation handlers are attached to IsActiveChanged, so both run on every change.
		/// Only HandleIsActiveTrue acts, and only when IsActive is true.
		/// </summary>
		public SchedulesListViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages, IConfiguration configuration) : base(navigationService)
		{
			_dialogMessages = dialogMessages;
			_apiService = apiService;
			_configuration = configuration;
			RefreshSchedulesCommand = new Command(ExecuteRefreshSchedulesCommand);
			AddScheduleCommand = new Command(ExecuteAddScheduleCommand);
			ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
			ShowContextCommand = new Command(ExecuteShowContextCommand);
			IsActiveChanged += HandleIsActiveTrue;
			IsActiveChanged += HandleIsActiveFalse;
			Environment = _configuration.EnvironmentOverlay;
			// The environment overlay is shown unless the "ShowEnvironmentOverlay" preference has
			// been set to false.
			EnvironmentVisible = (Preferences.Get("ShowEnvironmentOverlay", true));
		}

		private async void HandleIsActiveTrue(object sender, EventArgs args)
		{
			if (IsActive)
			{
				try
				{
					// Clearing the selection means a schedule chosen on an earlier visit cannot be
					// the target of a later context action.
					SelectedSchedule = null;
					//preload schedule list if available
					var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
					schedules = (schedules == null) ? new List<DirectSchedule>() : schedules;
					var defaultSchedule = schedules.FirstOrDefault(x => x.IsDefault);
					HasDefaultSchedule = defaultSchedule != null;
					HasNoSchedules = schedules.Count < 1;
					// Passing true makes the expiry check always ask for a fresh server copy,
					// whatever the age of the cached one.
					GetSchedulesForSites(true);
					schedules = null;
					defaultSchedule = null;
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(HandleIsActiveTrue), typeof(SchedulesListViewModel).ToString(), "");
				}
				finally
				{
					IsRefreshing = false;
				}
			}
		}

		private void HandleIsActiveFalse(object sender, EventArgs args)
		{
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			try
			{
				// The context dialog returns the chosen action here. Each branch works on
				// SelectedSchedule, which was set in ExecuteShowContextCommand before the dialog
				// opened.
				if (parameters.ContainsKey("scheduleContextResult"))
				{
					var contextResult = parameters.GetValue<ScheduleContextResultCodes>("scheduleContextResult");

					switch (contextResult)
					{
						case ScheduleContextResultCodes.ViewEdit:
							await OpenScheduleDetails();
							break;
						case ScheduleContextResultCodes.SetToZones:
							await SelectZonesToAssignScheduleTo();
							break;
						case ScheduleContextResultCodes.CopyTo:
							await SelectSchedulesToCopyScheduleTo();
							break;
						case ScheduleContextResultCodes.Delete:
							// Delete does not run yet; it opens a confirmation dialog whose answer
							// comes back through the "message" parameter below.
							await ShowDialogMessage(_dialogMessages.ConfirmDeleteSchedule);
							break;
						default:
							break;
					}
				}
				if (parameters.ContainsKey("message"))
				{
					var dialogMessage = parameters.GetValue<DialogMessage>("message");
					var dialogMessageResult = dialogMessage.Result;

					// The returned dialog is recognised by its title. "Button2" is the result that
					// confirms the deletion, and any other result leaves the schedule in place.
					if (dialogMessage.Title == _dialogMessages.ConfirmDeleteSchedule.Title)
					{
						switch (dialogMessage.Result)
						{
							case ("Button2"):
								await DeleteSchedule();
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SchedulesListViewModel).ToString(), "");
			}
		}

		private void GetSchedulesForSites(bool force = false)
		{
			// GetAndFetchLatest can emit twice: once with the cached list, if there is one, and
			// once with the fetched list, which it also writes back under "Schedules". The
			// subscriber below therefore has to cope with being called more than once.
			var dataSource = BlobCache.LocalMachine
				.GetAndFetchLatest("Schedules",
					GetSiteSchedulesFromServer, (offset) =>
					{
						var elapsed = DateTimeOffset.Now - offset;
						// For example, with force false, a list cached 30 hours ago is fetched
						// again, while one cached 3 hours ago is not.
						bool isExpired = force || elapsed > new TimeSpan(24, 0, 0); //The Elapsed time is over one day so pull a new list 
						return isExpired;
					});

			dataSource.Subscribe(
				 siteschedules => Device.BeginInvokeOnMainThread(() =>
				  {
					 IsRefreshing = false;
					 try
					  {
							var defaultSchedule = siteschedules?.FirstOrDefault(x => x.IsDefault);
							if (defaultSchedule != null)
							{
							  // The default schedule's name and description are replaced with
							  // localized text before it is shown.
							  defaultSchedule.ScheduleName = LanguageResources.Default24;
							  defaultSchedule.ScheduleDescription = LanguageResources.DefaultComfortSchedule;
							  // HasDefaultSchedule is only ever set to true here; a list without a
							  // default leaves an earlier true value unchanged.
							  HasDefaultSchedule = true;
							}

							HasNoSchedules = siteschedules == null || siteschedules.Count < 1;
							DefaultSchedule = defaultSchedule;
							UpdateListItems(siteschedules);
					  }
					 catch (Exception ex)
					  {
						  Logger.LogException(ex, nameof(GetSchedulesForSites), typeof(SchedulesListViewModel).ToString(), "");
					  }
				  }),
				err => HandleError(err, nameof(GetSchedulesForSites), typeof(SchedulesListViewModel).ToString()));
		}

		public async Task<List<DirectSchedule>> GetSiteSchedulesFromServer()
		{
			// Throwing when there is no connectivity makes GetAndFetchLatest report an error
			// instead of caching an empty result.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new NoInternetException("No internet");
			Logger.LogEvent("Calling API to get schedules for sites", nameof(GetSiteSchedulesFromServer), typeof(SchedulesListViewModel).ToString());
			var schedules = await _apiService.GetAllSchedulesForSites();
			return schedules;
		}

		private void UpdateListItems(List<DirectSchedule> schedules)
		{
			try
			{
				if ((schedules != null) && (schedules.Count > 0))
				{
					// Enumerable.OrderBy is a stable sort, so the second ordering by SiteName
					// keeps the ScheduleName order inside each site. For example, site B with
					// schedules Z and A, and site A with schedule M, gives groups A: M and then B:
					// A, Z. Default schedules are left out because they are shown through
					// DefaultSchedule.
					var grouped = from schedule in schedules.Where(x => !x.IsDefault).OrderBy(schedule => schedule.ScheduleName).OrderBy(schedule => schedule.SiteName)
								  group schedule by schedule.SiteName into scheduleGroup
								  select new Grouping<string, DirectSchedule>(scheduleGroup.Key, scheduleGroup);
					SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>(grouped);
				}
				else
				{
					// A null or empty input still yields an empty collection, so the list binding
					// never receives null from this method.
					SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>();
				}
				System.Console.WriteLine(schedules);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(UpdateListItems), typeof(SchedulesListViewModel).ToString(), "");
			}
		}

		public void ExecuteRefreshSchedulesCommand(object obj)
		{
			try
			{
				// GetSchedulesForSites only subscribes and returns at once, so the finally block
				// runs before any data arrives; the subscriber clears IsRefreshing again when
				// results come in.
				IsRefreshing = true;
				GetSchedulesForSites(true);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(ExecuteRefreshSchedulesCommand), typeof(SchedulesListViewModel).ToString(), "");
			}
			finally
			{
				IsRefreshing = false;
			}
		}

		private async void ExecuteAddScheduleCommand(object obj)
		{
			// CanNavigate blocks repeated taps from starting a second navigation while one is in
			// progress. It is restored in finally even when navigation throws.
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					var param = new NavigationParameters
					{
						{ "selectSiteMode", SelectSiteMode.Schedule },
					};
					await NavigationService.NavigateAsync("SelectSite", param);
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(ExecuteAddScheduleCommand), typeof(SchedulesListViewModel).ToString(), "");
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}
		private async void ExecuteScheduleSelectedCommand(object obj)
		{
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					// The command parameter must be a DirectSchedule; any other type causes an
					// InvalidCastException, which the catch block logs.
					var schedule = (DirectSchedule)obj;
					SelectedSchedule = schedule;

					await OpenScheduleDetails();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(ExecuteScheduleSelectedCommand), typeof(SchedulesListViewModel).ToString(), "");
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}
		/// <summary>
		/// Does nothing when no schedule is selected. The loading indicator is disposed by the
		/// using block once navigation finishes or throws.
		/// </summary>
		private async Task OpenScheduleDetails()
		{


			if (SelectedSchedule != null)
			{
				using (_dialogs.Loading(LanguageResources.Loading))
				{
					await Task.Delay(200); //Added this delay to ensure the loading indicator has time to be displayed. On android this doesn't seem to be neened

					var param = new NavigationParameters
					{
						{ "selectedSchedule", SelectedSchedule },
					};
					await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
				}
			}
		}
		private async Task SelectZonesToAssignScheduleTo()
		{
			if (SelectedSchedule != null)
			{
				// A schedule tied to a site goes straight to that site's zone picker. A schedule
				// without a site first opens the site picker, and it still passes the null siteId
				// along.
				if (SelectedSchedule.SiteId.HasValue)
				{
					var param = new NavigationParameters
					{
						{ "selectZoneMode", SelectZoneMode.CopyScheduleTo },
						{ "selectedSchedule",  _SelectedSchedule },
						{ "siteId", _SelectedSchedule.SiteId }
					};
					await NavigationService.NavigateAsync("SelectZone", param);
				}
				else //no siteId so allow assigning to any zone in any site
				{
					var param = new NavigationParameters
					{
						{ "selectSiteMode", SelectSiteMode.ApplyScheduleTo },
						{ "selectedSchedule",  _SelectedSchedule },
						{ "siteId", _SelectedSchedule.SiteId }
					};
					await NavigationService.NavigateAsync("SelectSite", param);
				}
			}
		}
		private async Task SelectSchedulesToCopyScheduleTo()
		{
			if (SelectedSchedule != null)
			{
				// Copying within a site opens the schedule picker and passes the current Id, for
				// use by that picker. Without a site, a site is chosen first and then a schedule.
				if (SelectedSchedule.SiteId.HasValue)
				{ //open schedule picker
					var param = new NavigationParameters
					{
						{ "selectScheduleMode", SelectScheduleMode.CopyScheduleToOtherSchedules },
						{ "currentScheduleId", _SelectedSchedule.Id },
						{ "siteId", _SelectedSchedule.SiteId }
					};
					await NavigationService.NavigateAsync("SelectSchedule", param);
				}
				else
				{ //no siteId so open site picker to pick a site then a schedule
					var param = new NavigationParameters
					{
						{ "selectSiteMode", SelectSiteMode.CopyScheduleTo },
						{ "selectedSchedule",  _SelectedSchedule },
						{ "siteId", _SelectedSchedule.SiteId }
					};
					await NavigationService.NavigateAsync("SelectSite", param);
				}
			}
		}

		private async void ExecuteShowContextCommand(object obj)
		{
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					var schedule = (DirectSchedule)obj;
					SelectedSchedule = schedule;
					var param = new NavigationParameters
					{
						{ "isDefault", schedule.IsDefault }
					};
					await NavigationService.NavigateAsync("DialogScheduleContext", param);
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(ExecuteShowContextCommand), typeof(SchedulesListViewModel).ToString(), "");
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}

		private async Task DeleteSchedule()
		{
			IProgressDialog progressDialog = null;

			try
			{
				// Default schedules and schedules without a site are skipped without any error or
				// message.
				if (SelectedSchedule != null && !SelectedSchedule.IsDefault && SelectedSchedule.SiteId != null)
				{
					if (Connectivity.NetworkAccess == NetworkAccess.Internet)
					{
						progressDialog = _dialogs.Loading(LanguageResources.Deleting);

						Logger.LogEvent("Calling API to delete schedule", nameof(DeleteSchedule), typeof(SchedulesListViewModel).ToString());
						await _apiService.DeleteSchedule(SelectedSchedule);
						Logger.LogEvent("Schedule deleted in cloud - updating cache", nameof(DeleteSchedule), typeof(SchedulesListViewModel).ToString());
						// The cache is updated only after the API call succeeds. If the call
						// throws, the catch block shows CouldNotDeleteSchedule and the cached list
						// stays unchanged.
						var scheds = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
						// The filter matches on Id, so every cached entry with the deleted
						// schedule's Id is removed.
						scheds = scheds.Where(x => x.Id != SelectedSchedule.Id).ToList(); //Remove the deleted schedule from the list in the cache
						await BlobCache.LocalMachine.InsertObject("Schedules", scheds);
						UpdateListItems(scheds);
					}
					else
					{
						throw new NoInternetException("No connection");
					}
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(DeleteSchedule), typeof(SchedulesListViewModel).ToString(), _dialogMessages.CouldNotDeleteSchedule);
			}
			finally
			{
				// The progress dialog is created only on the online path, so it may be null here.
				if (progressDialog != null) { progressDialog.Dispose(); };
			}
		}
		public override void OnResume()
		{
			base.OnResume();
			try
			{
				// Only iOS forces a fresh fetch when the app resumes; other platforms keep the
				// list already shown.
				if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
				{
					GetSchedulesForSites(true);
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(OnResume), typeof(SchedulesListViewModel).ToString());
			}
		}
	}
}
