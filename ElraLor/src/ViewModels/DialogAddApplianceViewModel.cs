/*
 * When the dialog opens, it reads the request from the in-memory cache, validates it and sends it
 * to the API. Meanwhile it moves Progress through 10, 50 and 100 along with the label. Whatever
 * happens, it always navigates back exactly once with a result code. That code starts as a
 * validation error and becomes a connection error just before the API call. A failed validation
 * therefore reports the validation error, while an exception, a failed call or an unsuccessful
 * response reports the connection error.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Adds the cached "AddApplianceRequest" to its zone, then goes back with
    /// "addApplianceDialogResult" and, on success, the added "appliance".
    /// </summary>
    public class DialogAddApplianceViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;

        double _Progress;
        public double Progress
        {
            get { return _Progress; }
            set { SetProperty(ref _Progress, value); }
        }

        string _ProgressLabel;
        public string ProgressLabel
        {
            get { return _ProgressLabel; }
            set { SetProperty(ref _ProgressLabel, value); }
        }

        public DialogAddApplianceViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var result = AddApplianceDialogResult.ValidationErrorOccurred;
            DirectAppliance appliance = null;
            AddApplianceRequest request = null;
            try
            {
                Progress = 10;
                ProgressLabel = LanguageResources.Connecting;
                // If nothing is cached under this key, GetObject fails with KeyNotFoundException,
                // and the catch turns that into ConnectionToApplianceError.
                request = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                await Task.Delay(300);

                if (request.ValidateProperties())
                {
                    result = AddApplianceDialogResult.ConnectionToApplianceError;
                    Progress = 50;
                    var response = await _apiService.AddAppliance(request);

                    // Success needs both the success code and a returned appliance. A success code
                    // without an appliance still reports a connection error, and no "appliance"
                    // parameter is sent back.
                    if (response?.ResultCode == (int)AddApplianceResultCodes.ApplianceAddedSuccessfully && response.DirectAppliance != null)
                    {
                        appliance = response.DirectAppliance;
                        result = AddApplianceDialogResult.ApplianceAddedSuccessfully;
                        Progress = 100;
                        ProgressLabel = LanguageResources.Connected;
                    }
                }
            }
            catch (Exception ex)
            {
                result = AddApplianceDialogResult.ConnectionToApplianceError;
                // request?.Id is null when the cache read itself failed.
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(DialogAddApplianceViewModel).ToString(), request?.Id);
            }

            // This runs after the try/catch, so the dialog closes on every path, including
            // exceptions.
            var param = new NavigationParameters { { "addApplianceDialogResult", result } };
            if (appliance != null)
            {
                param.Add("appliance", appliance);
            }

            // Goes back on the main thread, since the API call may finish on another one.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.GoBackAsync(param));
        }
    }
}
