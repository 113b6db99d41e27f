/*
 * Shows a confirmation screen after appliances are moved or a zone is deleted. On navigation it
 * reads a mode and zone name from the parameters, and a site id in the zone-deleted mode, then
 * fills Title and DetailedMessage from localized strings. The close command checks the same stored
 * mode to choose between returning to the root or overview and stepping back one page.
 */
using System;
using System.Windows.Input;
using Akavache;
using ElraLor.Common.Utils;
using FFImageLoading;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;
using Constants = ElraLor.Common.Constants;

namespace ElraLor.ViewModels
{
	public class MoveApplianceSuccessViewModel : BaseViewModel
	{
		public ICommand CloseCommand { get; set; }
		
		private string _Title;
		public string Title
		{
			get { return _Title; }
			set { SetProperty(ref _Title, value); }
		}

		private string _DetailedMessage;
		public string DetailedMessage
		{
			get { return _DetailedMessage; }
			set { SetProperty(ref _DetailedMessage, value); }
		}

		private string _ZoneName { get; set; }
		/// <summary>
		/// Only the zone-deleted mode sets _SiteId, and only that mode reads it on close.
		/// </summary>
		private Guid _SiteId { get; set; }

		/// <summary>
		/// Set in OnNavigatingTo and read in ExecuteCloseCommand. If the mode key is absent, it
		/// keeps its earlier value.
		/// </summary>
		private Constants.MoveApplianceSuccessPageType _Mode;

		public MoveApplianceSuccessViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			CloseCommand = new Command(ExecuteCloseCommand);			
		}		

		public override void OnNavigatingTo(INavigationParameters parameters)
		{
			try
			{  
				// This inner catch keeps a preload failure from stopping the titles and messages
				// from being set.
				try
				{
					// Preload the circle icon
					ImageService.Instance?.LoadCompiledResource("temp_circle") ?.Preload();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, "Error preloading images", typeof(MoveApplianceSuccessViewModel).ToString());
				}

				// Without this key, Title and DetailedMessage stay unset. The zoneName key is read
				// without a presence check.
				if (parameters.ContainsKey("moveApplianceSuccessMode"))
				{
					_Mode = parameters.GetValue<Constants.MoveApplianceSuccessPageType>("moveApplianceSuccessMode");
					_ZoneName = parameters.GetValue<string>("zoneName");

					// Each detail string has the zone name put into its placeholder by
					// string.Format.
					switch (_Mode)
					{
						case Constants.MoveApplianceSuccessPageType.SingleAppliance:
							Title = LanguageResources.ProductMovedUppercase;
							DetailedMessage = string.Format(LanguageResources.ProductMovedDetail, _ZoneName);
							break;
						case Constants.MoveApplianceSuccessPageType.MultipleAppliances:
							Title = LanguageResources.ProductsMovedUppercase;
							DetailedMessage = string.Format(LanguageResources.ProductsMovedDetail, _ZoneName);
							break;
						case Constants.MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved:
							_SiteId = parameters.GetValue<Guid>("siteId");
							Title = LanguageResources.ZoneDeletedUppercase;
							DetailedMessage = string.Format(LanguageResources.ZoneDeletedAndProductsMoved, _ZoneName);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(OnNavigatingTo), typeof(MoveApplianceSuccessViewModel).ToString());
			}
		}

		private async void ExecuteCloseCommand(object obj)
		{
			// CanNavigate is cleared before navigating and restored in finally, so taps are
			// ignored while it is false.
			if (CanNavigate)
			{
				CanNavigate = false;

				try
				{
					if (_Mode == Constants.MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved)
					{
						// If the zone was deleted, return to the root
						Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(_SiteId, false, true));
					}
					else
					{
						// Go back to the zone page and add the "goBack" key
						var param = new NavigationParameters();
						// The previous page receives goBack = true in its navigation parameters.
						param.Add("goBack", true);

						await NavigationService.GoBackAsync(param);
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(MoveApplianceSuccessViewModel).ToString());
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}
	}
}
