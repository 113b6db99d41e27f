/*
 * Runs a progress dialog that connects a phone to an appliance over BLE and reports the outcome
 * back to the page that opened it. On navigation it loads the pending AddApplianceRequest from the
 * Akavache in-memory cache and picks one of three flows from the "connectToApplianceDialogType"
 * parameter: scan and pair; scan, pair and read the appliance's network settings; or write network
 * settings and then poll a status characteristic until the appliance reports success, an error
 * code or a timeout. The static BLECache holds the adapter and the paired target device, so the
 * write flow depends on an earlier pairing flow having stored BLECache.TargetBLEDevice. Reads and
 * writes go through _bleConfig, whose entries must first be filled by
 * MapWithLocalBleCharacterictics. Outcomes are reported through CloseDialogWithResult, which
 * navigates back with a "connectionResult" parameter.
 */
using System;
using ElraLor.BLE;
using ElraLor.BLE.Events;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using System.Reactive.Linq;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Progress (a percentage) and ProgressLabel (localized text) are updated at each step so the
    /// dialog can show how far the connection has got. The scan, pairing and polling steps continue
    /// in event handlers and timer callbacks after the starting method has returned.
    /// </summary>
    public class DialogConnectingToApplianceViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        /// <summary>
        /// Table of the appliance's characteristics, indexed by BleCharaceracteristics values; each
        /// entry's DiscoveredCharacteristic is filled by MapWithLocalBleCharacterictics and then
        /// used by every read and write. It is created with the view model, so the mapping belongs
        /// to this dialog instance.
        /// </summary>
        readonly BLEConfiguration _bleConfig = new BLEConfiguration();
        /// <summary>
        /// Replaced from the in-memory cache in OnNavigatedTo; BLEIdentifier is matched against
        /// scanned device names, SecurityCode becomes the device pin, and Id is attached to logged
        /// exceptions.
        /// </summary>
        AddApplianceRequest _AddApplianceRequest = new AddApplianceRequest();
        /// <summary>
        /// Holds the values written to the appliance in the write flow and collects the values read
        /// back in the bond-and-read flow, after which it is stored under
        /// "ApplianceBLENetworkSettings".
        /// </summary>
        ApplianceNetworkSettings _ApplianceNetworkSettings = new ApplianceNetworkSettings();
        /// <summary>
        /// Counts status code 302 replies during polling; reset to zero just before polling starts,
        /// and a third 302 ends polling with an error.
        /// </summary>
        int _ErrorCount = 0;
        /// <summary>
        /// Incremented on every poll and not reset anywhere in this class;
        /// UpdateProgressLabelForLongRunningConnect uses it to choose which "still working" label
        /// to show.
        /// </summary>
        int _LoopCount = 0;
        /// <summary>
        /// Reset just before polling starts; ReadConnectionCharacteristicFromAppliance closes the
        /// dialog with BLETimeout once more than two minutes have passed since this time.
        /// </summary>
        DateTime _TimerStartTime = DateTime.Now;
        /// <summary>
        /// Set from the navigation parameter; BleAdapter_DeviceDiscovered reads it after pairing to
        /// choose between closing right away and reading the appliance's settings first.
        /// </summary>
        ConnectToApplianceDialogType _DialogType = ConnectToApplianceDialogType.BLEBonding;

        #region Properites
        double _Progress;
        /// <summary>
        /// Percentage shown by the dialog; the flows step it through fixed values such as 10, 25,
        /// 50, 75, 85 and 100.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            set { SetProperty(ref _Progress, value); }
        }

        string _ProgressLabel;
        /// <summary>
        /// Localized status text chosen from LanguageResources at each step; during long polling it
        /// rotates by poll count.
        /// </summary>
        public string ProgressLabel
        {
            get { return _ProgressLabel; }
            set { SetProperty(ref _ProgressLabel, value); }
        }

        /// <summary>
        /// Null until a scanned device's name matches the request; the scan-timeout handler checks
        /// for null to decide whether it still has to close the dialog.
        /// </summary>
        public IDevice BLEDevice { get; set; }

        public AddApplianceRequest AddApplianceRequest
        {
            get { return _AddApplianceRequest; }
            set { SetProperty(ref _AddApplianceRequest, value); }
        }

        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get { return _ApplianceNetworkSettings; }
            set { SetProperty(ref _ApplianceNetworkSettings, value); }
        }
        #endregion

        public DialogConnectingToApplianceViewModel(INavigationService navigationService, IAPIService apiService)
                : base(navigationService)
        {
            _apiService = apiService;
        }
        /// <summary>
        /// The entry point of all three flows. It is async void, so every failure must be caught
        /// here: any exception, including a missing cache key or an unknown dialog type, is logged
        /// and closes the dialog with ConnectionFailed.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
         {
            base.OnNavigatedTo(parameters);

            try
            {
                // Akavache's GetObject raises an error when the key is absent, so opening the
                // dialog without a cached request ends in ConnectionFailed.
                AddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                Progress = 10;
                await Task.Delay(300);

                // Without this parameter no flow starts, and the dialog stays at 10% with nothing
                // left to close it.
                if (parameters.ContainsKey("connectToApplianceDialogType"))
                {
                    _DialogType = parameters.GetValue<ConnectToApplianceDialogType>("connectToApplianceDialogType");

                    switch (_DialogType)
                    {
                        case ConnectToApplianceDialogType.BLEBonding:
                            await StartScanningAndBonding();
                            break;
                        case ConnectToApplianceDialogType.BLEWriteCharacteristics:
                            // The write flow requires cached settings, with no fallback; if the
                            // key is missing, the exception reaches the catch below and the result
                            // is ConnectionFailed.
                            ApplianceNetworkSettings = await BlobCache.InMemory.GetObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings");
                            await StartWritingCharacteristics();
                            break;
                        case ConnectToApplianceDialogType.BLEBondAndRead:
                            // The bond-and-read flow replaces a missing cache entry with empty
                            // settings, because the read step fills them from the appliance
                            // anyway.
                            ApplianceNetworkSettings = await BlobCache.InMemory.GetObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings")
                                                                .Catch(Observable.Return(new ApplianceNetworkSettings()));
                            await StartScanningAndBonding();
                            break;
                        default:
                            // Thrown into the catch below, so an unhandled dialog type is reported
                            // as ConnectionFailed.
                            throw new Exception("Invalid dialog type");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogConnectingToApplianceViewModel).ToString(), AddApplianceRequest?.Id);
                // Reports the failure to the caller, which also tears down any open BLE
                // connections because the result is neither success nor BLEIsNotTurnedOn.
                await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
            }
        }

        /// <summary>
        /// Every reported outcome passes through here. The navigation back is posted to the main
        /// thread, so this returns before the dialog has actually closed, and the caller reads the
        /// result from the "connectionResult" parameter.
        /// </summary>
        async Task CloseDialogWithResult(ConnectToApplianceResult result)
        {
            // A successful connection is left open so that the paired device stored in
            // BLECache.TargetBLEDevice can be used by a later flow; BLEIsNotTurnedOn skips the
            // teardown as well.
            if (result != ConnectToApplianceResult.ConnectionSucceeded && result != ConnectToApplianceResult.BLEIsNotTurnedOn)
                await CloseActiveBleConnectionsIfAny(true);

            // Navigation must run on the UI thread, while callers may be timer tasks or BLE event
            // handlers.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("connectionResult", result);

                await NavigationService.GoBackAsync(param);
            });
        }

        void CloseDialogWithoutResult()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.GoBackAsync();
            });
        }

        #region BLE Discovery and Bonding
        /// <summary>
        /// Prepares the adapter, makes sure Bluetooth is on, and starts a 30 s scan. The rest of
        /// the work (match, pair, read) happens later in BleAdapter_DeviceDiscovered or
        /// BLEAdapter_ScanTimeoutElapsed, so this method returns as soon as the scan is running.
        /// Any exception here is reported as BLEStartScanError.
        /// </summary>
        async Task StartScanningAndBonding()
        {
            try
            {
                Logger.LogEvent("Start scanning and bonding",
                                "StartScanningAndBonding",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                Progress = 25;
                ProgressLabel = LanguageResources.Initializing;
                await Task.Delay(300);

                // The 5 s pause happens only when an adapter is already cached, that is on a
                // repeat pass within the app; the first pass fetches the adapter below without
                // waiting.
                if (BLECache.BLEAdapter != null)
                {
                    await Task.Delay(5000);
                }

                // The adapter is fetched once from DependencyService and shared through BLECache
                // by every method here and in later dialogs.
                if (BLECache.BLEAdapter == null)
                    BLECache.BLEAdapter = DependencyService.Get<IAdapter>(DependencyFetchTarget.GlobalInstance);

                // Existing connections are closed before scanning; the same helper is called with
                // true when closing after a failure.
                await CloseActiveBleConnectionsIfAny(false);

                // On iOS an adapter that still reports Unknown gets one extra second before its
                // status is checked.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS" && BLECache.BLEAdapter.Status == BLEAdapterStatus.Unknown)
                {
                    await Task.Delay(1000);
                }

                bool adapterPoweredOn = false;

                // Only PoweredOn counts as on. On Android, if the app can control the adapter, it
                // tries to switch it on and checks again after 1 s. Elsewhere, or if that fails,
                // the flow ends with BLEIsNotTurnedOn.
                if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                {
                    adapterPoweredOn = true;
                }
                else
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                        if (BLECache.BLEAdapter.CanControlAdapterState())
                        {
                            try
                            {
                                // Turn adapter on
                                BLECache.BLEAdapter.SetAdapterState(true);
                                // Wait for adapter to be powered on
                                await Task.Delay(1000);
                                // Check adapter status
                                if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                                {
                                    adapterPoweredOn = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from switching the adapter on is only logged;
                                // adapterPoweredOn stays false, so the user is told Bluetooth is
                                // off rather than getting a scan error.
                                Logger.LogEvent("Could not set adapter BLE state: " + ex.Message,
                                        "StartScanningAndBonding",
                                        typeof(DialogConnectingToApplianceViewModel).ToString());

                            }
                        }
                    }
                }

                if (adapterPoweredOn)
                {
                    Progress = 50;
                    ProgressLabel = LanguageResources.Searching;
                    await Task.Delay(300);

                    // The status is checked again after the 300 ms pause, and a drop at this point
                    // is treated as a scan start error instead of BLEIsNotTurnedOn.
                    if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                    {
                        // After 30 s without a stop the adapter raises ScanTimeoutElapsed, which
                        // closes the dialog if nothing matched.
                        BLECache.BLEAdapter.ScanTimeout = TimeSpan.FromSeconds(30);

                        Logger.LogEvent("Starting scan",
                                "StartScanningAndBonding",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                        // Both handlers are attached right after the scan starts. UnregisterEvents
                        // removes them on a match, on timeout, or on a pairing failure, so each
                        // scan ends with both handlers removed.
                        BLECache.BLEAdapter.StartScanningForDevices();

                        BLECache.BLEAdapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
                        BLECache.BLEAdapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;
                    }
                    else
                    {
                        // Goes to the catch below and is reported as BLEStartScanError.
                        throw new Exception("Could not start scanning - BLE Adapter is not powered on");
                    }
                }
                else
                {
                    Logger.LogEvent("BLE is not turned on", 
                                    "StartScanningAndBonding",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    // Not a failure of this code: the caller gets BLEIsNotTurnedOn and the
                    // existing connections are not torn down.
                    await CloseDialogWithResult(ConnectToApplianceResult.BLEIsNotTurnedOn);
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Exception on StartScanAndBonding: " + ex.Message,
                                "StartScanningAndBonding",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                Logger.LogException(ex, 
                                    "StartScanningAndBonding",
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id);
                
                await CloseDialogWithResult(ConnectToApplianceResult.BLEStartScanError);
            }
            finally
            {
                // Runs as soon as the scan has started or the method has failed, not when pairing
                // finishes, because the later steps run in the event handlers.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Called for every device the scan finds; devices whose trimmed name differs from the
        /// request's BLEIdentifier are ignored. On a match it stops the scan, pairs, and then
        /// either closes with success (BLEBonding) or reads the appliance settings first. Any
        /// failure is reported as BLEBondingError. It is async void, so the catch is the only place
        /// its errors surface.
        /// </summary>
        async void BleAdapter_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            try
            {
                Logger.LogEvent("Discovered BLE Device: " + e.Device.Name, 
                                "BleAdapter_DeviceDiscovered",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                if (e?.Device?.Name != null)
                {
                    // Plain string equality, so the match is case-sensitive and exact after
                    // trimming; for example the advertised name "ABC12 " matches the identifier
                    // "ABC12", but "abc12" does not.
                    if (e.Device.Name?.Trim() == AddApplianceRequest.BLEIdentifier)
                    {
                        Logger.LogEvent("Stop scanning for devices - device searched for was found: " + e?.Device?.Name, 
                                        "BleAdapter_DeviceDiscovered", 
                                        typeof(DialogConnectingToApplianceViewModel).ToString());
                        
                        // The scan is stopped and both handlers removed before pairing, so later
                        // discoveries and the scan timeout cannot start a second pairing or close
                        // the dialog during this one.
                        BLECache.BLEAdapter.StopScanningForDevices();
                        UnregisterEvents();

                        Progress = 75;
                        ProgressLabel = LanguageResources.ApplianceFound;
                        await Task.Delay(300);

                        // Setting this before pairing means a scan timeout raised meanwhile sees a
                        // device and leaves the outcome to this handler.
                        BLEDevice = e.Device;

                        Logger.LogEvent("Start trying to pair: " + e?.Device?.Name, "BleAdapter_DeviceDiscovered", typeof(DialogConnectingToApplianceViewModel).ToString());
                        
                        // Can take tens of seconds: up to 20 s of connect attempts, up to 31 s of
                        // bond checks on Android, and then the service and characteristic reads.
                        bool pairedWithDevice = await PairWithSelectedDevice();

                        if (pairedWithDevice)
                        {
                            Logger.LogEvent("Paired with BLE Device: " + e.Device.Name, "BleAdapter_DeviceDiscovered", typeof(DialogConnectingToApplianceViewModel).ToString());
                            
                            // Only BLEBonding finishes here; the bond-and-read flow goes on to
                            // read the appliance's current network configuration into
                            // ApplianceNetworkSettings.
                            if (_DialogType == ConnectToApplianceDialogType.BLEBonding)
                            {
                                Progress = 100;
                                await Task.Delay(1000);
                                await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                            }
                            else
                            {
                                Progress = 85;
                                ProgressLabel = LanguageResources.ReadingCurrentConfig;
                                await Task.Delay(300);

                                // The read method returns true whenever it runs to the end, so a
                                // failed read reaches this handler as an exception and is reported
                                // as BLEBondingError.
                                if (await ReadAllCharacteristicsFromAppliance())
                                {
                                    Progress = 100;
                                    await Task.Delay(1000);
                                    await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                                }
                                else
                                {
                                    throw new Exception("Could not read values from device");
                                }
                            }
                        }
                        else
                        {
                            Logger.LogEvent("Could not pair with device: " + e.Device.Name,
                                            "BleAdapter_DeviceDiscovered",
                                            typeof(DialogConnectingToApplianceViewModel).ToString());

                            // Goes to the catch below, which reports BLEBondingError and closes
                            // the open connections.
                            throw new Exception("Could not pair with device");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Exception in BleAdapter_DeviceDiscovered " + e.Device.Name + " " + ex.Message,
                                "BleAdapter_DeviceDiscovered",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                Logger.LogException(ex, 
                                    "BleAdapter_DeviceDiscovered", 
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id + " " + e?.Device?.Name);

                // Removes the handlers again in case the failure happened before the match path
                // had removed them; UnregisterEvents swallows its own errors.
                UnregisterEvents();
                await CloseDialogWithResult(ConnectToApplianceResult.BLEBondingError);
            }
        }

        /// <summary>
        /// Connects to BLEDevice, stores it and its pin in BLECache, bonds it on Android, and then
        /// proves the link by reading the characteristic whose UUID contains "5012". It returns
        /// true only if that read completes; it returns false if the device never shows up as
        /// connected or never becomes paired; and it rethrows an error raised while walking the
        /// services.
        /// </summary>
        async Task<bool> PairWithSelectedDevice()
        {
            // paired records the bonding outcome; result is set only when the verifying
            // characteristic read succeeds, and result is the value returned.
            bool paired = false;
            bool result = false;

            Logger.LogEvent("Connecting to BLE device: " + BLEDevice?.Name,
                            "PairWithSelectedDevice",
                            typeof(DialogConnectingToApplianceViewModel).ToString());

            // ConnectToDevice is not awaited; the fixed 5 s wait is what gives the connection time
            // to appear in ConnectedDevices.
            BLECache.BLEAdapter.ConnectToDevice(BLEDevice);
            await Task.Delay(5000);

            Logger.LogEvent("Number of Connected devices: " + BLECache.BLEAdapter.ConnectedDevices.Count().ToString(), 
                            "PairWithSelectedDevice", 
                            typeof(DialogConnectingToApplianceViewModel).ToString());

            int count = 0;
            foreach (var device in BLECache.BLEAdapter.ConnectedDevices)
            {
                Logger.LogEvent("Connected device: " + count.ToString() + ": " + device.Name, 
                                "PairWithSelectedDevice", 
                                typeof(DialogConnectingToApplianceViewModel).ToString());
                
                count++;
            }

            // The connected device is found by Id, not by name, so a different connected device
            // with the same name is not picked.
            var targetBLEDevice = BLECache.BLEAdapter.ConnectedDevices.FirstOrDefault(x => x.Id == BLEDevice.Id);

            if (targetBLEDevice == null)
            {
                // Up to three more connect attempts, each followed by a 5 s wait; for example, if
                // the device appears on the second retry, the loop stops after 5 + 5 + 5 s in
                // total, counting the first attempt above.
                for (int retry = 0; retry < 3; retry++)
                {
                    BLECache.BLEAdapter.ConnectToDevice(BLEDevice);
                    await Task.Delay(5000);

                    targetBLEDevice = BLECache.BLEAdapter.ConnectedDevices.FirstOrDefault(x => x.Id == BLEDevice.Id);

                    if (targetBLEDevice != null)
                        break;

                    Logger.LogEvent("Target Device null - device didnt connect.  Retry attempt: " + (retry + 1),
                                    "PairWithSelectedDevice", 
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                }
            }

            if (targetBLEDevice != null)
            {
                // Stored globally so that the write flow, opened later in a separate dialog, can
                // reach the same device through MapWithLocalBleCharacterictics.
                BLECache.TargetBLEDevice = targetBLEDevice;

                Logger.LogEvent("Will be using BLE PASSCODE",
                                "PairWithSelectedDevice",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                // The appliance's security code from the request is stored with the device in
                // BLECache as its pin.
                BLECache.TargetBLEDevicePin = AddApplianceRequest.SecurityCode;

                // Device.Android is the string "Android", the same value RuntimePlatform is
                // compared with elsewhere in this class.
                if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                {
                    if (BLECache.TargetBLEDevice.PairingStatus == BLEPairingStatus.Paired)
                    {
                        Logger.LogEvent("Device already paired.  Will return true - device is connected: " + targetBLEDevice?.Name, 
                                        "PairWithSelectedDevice", 
                                        typeof(DialogConnectingToApplianceViewModel).ToString());
                                    
                        paired = true;
                    }
                    else
                    {
                        Logger.LogEvent("Trying to create bond: " + targetBLEDevice?.Name, 
                                        "PairWithSelectedDevice", 
                                        typeof(DialogConnectingToApplianceViewModel).ToString());
                        // After CreateBond and a 1 s wait, the status is checked up to three times
                        // with a 10 s wait after each miss; three misses take 1 + 30 = 31 s and
                        // leave paired false, so the method returns false.
                        BLECache.TargetBLEDevice.CreateBond();

                        await Task.Delay(1000);

                        for (int x = 0; x < 3; x++)
                        {
                            if (BLECache.TargetBLEDevice.PairingStatus == BLEPairingStatus.Paired)
                            {
                                Logger.LogEvent("Device paired " + targetBLEDevice?.Name,
                                                "PairWithSelectedDevice",
                                                typeof(DialogConnectingToApplianceViewModel).ToString());
                                
                                paired = true;
                                break;
                            }
                            else
                            {
                                Logger.LogEvent("Not paired - trying again in 10 seconds: " + targetBLEDevice?.Name,
                                                "PairWithSelectedDevice",
                                                typeof(DialogConnectingToApplianceViewModel).ToString());
                                await Task.Delay(TimeSpan.FromSeconds(10));
                            }
                        }
                    }
                }
                else
                {
                    //iOS pairing status is always Unknown.  
                    paired = true;
                }

                // If Android bonding failed, result stays false and no service is queried.
                if (paired)
                {
                    Logger.LogEvent("Trying to get services from device: " + targetBLEDevice?.Name,
                                    "PairWithSelectedDevice",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());

                    System.Collections.Generic.IEnumerable<IService> services = null;
                    try
                    {
                        int serviceRetry = 0;

                        // Up to three attempts, with no pause between them; an empty service list
                        // or an exception each uses up one attempt, and the loop ends early on the
                        // first non-empty list.
                        while (serviceRetry <3)
                        {
                            try
                            {
                                services = await BLECache.TargetBLEDevice.GetServicesNativeAsync();
                                if (services.Count() > 0)
                                {
                                    Logger.LogEvent("Services found: " + targetBLEDevice?.Name,
                                                    "PairWithSelectedDevice",
                                                    typeof(DialogConnectingToApplianceViewModel).ToString());

                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogEvent("Services did not return:" + targetBLEDevice?.Name + "  Retrying.  Retry count: " + (serviceRetry + 1),
                                               "PairWithSelectedDevice",
                                               typeof(DialogConnectingToApplianceViewModel).ToString());

                                Logger.LogException(ex,
                                                    "PairWithSelectedDevice",
                                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                                    AddApplianceRequest?.Id + " " + targetBLEDevice?.Name);
                            }
                            serviceRetry++;
                        }

                        // services holds the result of the last attempt, which may still be empty;
                        // an empty list simply skips the loop below and leaves result false.
                        if (services != null)
                        {
                            // Every service is visited, even after the verifying read has
                            // succeeded, because the break inside only leaves the retry loop for
                            // the current service.
                            foreach (var service in services)
                            {
    
                                Logger.LogEvent("Trying to get characteristics from service: " + targetBLEDevice?.Name, 
                                                "PairWithSelectedDevice", 
                                                typeof(DialogConnectingToApplianceViewModel).ToString());

                                System.Collections.Generic.IList<ICharacteristic> characteristics = null;

                                int characteristicRetry = 0;
                                // Also retried when the list is non-empty but has no "5012"
                                // characteristic, so such a service costs three reads of its
                                // characteristics.
                                while (characteristicRetry <3)
                                {
                                    try
                                    {
                                        characteristics = await service.GetCharacteristicsNativeAsync();

                                        if (characteristics.Count()>0)
                                        {
                                            Logger.LogEvent("Characteristics found: " + targetBLEDevice?.Name, 
                                                            "PairWithSelectedDevice", 
                                                            typeof(DialogConnectingToApplianceViewModel).ToString());

                                            // A substring match on the UUID text; the first
                                            // characteristic whose UUID contains "5012" is the one
                                            // used to prove the connection.
                                            var connectionStatusCharacteristic = characteristics.FirstOrDefault(x => x.Uuid.Contains("5012"));

                                            if (connectionStatusCharacteristic != null)
                                            {
                                                Logger.LogEvent("Trying to read connection characteristic to verify BLE connection: " + targetBLEDevice?.Name,
                                                        "PairWithSelectedDevice",
                                                        typeof(DialogConnectingToApplianceViewModel).ToString());

                                                // The bytes read are discarded; only a read that
                                                // completes counts. The timeout argument is 10000 on
                                                // Android and 35000 on other platforms.
                                                await connectionStatusCharacteristic.ReadNativeAsync(Xamarin.Forms.Device.RuntimePlatform == Device.Android ? 10000 : 35000);

                                                Logger.LogEvent("Characteristic read.  Device is connected: " + targetBLEDevice?.Name,
                                                                "PairWithSelectedDevice",
                                                                typeof(DialogConnectingToApplianceViewModel).ToString());

                                                // Once set, result stays true for the remaining
                                                // services; the break leaves only this service's
                                                // retry loop.
                                                result = true;
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogEvent("Characteristics did not return:"+ targetBLEDevice?.Name + "  Retrying.  Retry count: " + (characteristicRetry + 1),
                                                        "PairWithSelectedDevice",
                                                        typeof(DialogConnectingToApplianceViewModel).ToString());

                                        Logger.LogException(ex,
                                                            "PairWithSelectedDevice",
                                                            typeof(DialogConnectingToApplianceViewModel).ToString(),
                                                            AddApplianceRequest?.Id + " " + targetBLEDevice?.Name);

                                        // On iOS a single failed attempt ends retries for this
                                        // service, while Android keeps trying up to three times.
                                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                            break;
                                    }

                                    characteristicRetry++;
                                }

                                characteristics = null;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.LogEvent("COULD NOT CONNECT: " + targetBLEDevice?.Name + " :" + ex.Message,
                                        "PairWithSelectedDevice",
                                        typeof(DialogConnectingToApplianceViewModel).ToString());

                        // The error goes to BleAdapter_DeviceDiscovered, which reports it as
                        // BLEBondingError.
                        throw ex;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Maps the characteristics, then reads them one at a time in a fixed order with 5000 ms
        /// read timeouts and 200 ms pauses, filling ApplianceNetworkSettings. A characteristic that
        /// was not mapped is logged and skipped, leaving that field as it was. It returns true once
        /// it reaches the end; read errors escape as exceptions.
        /// </summary>
        async Task<bool> ReadAllCharacteristicsFromAppliance()
        {
            bool result = false;

            await MapWithLocalBleCharacterictics();

            // Connection type is only logged, from its first byte, and is not stored in the
            // settings.
            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionType].DiscoveredCharacteristic != null)
            {
                var bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionType].DiscoveredCharacteristic.ReadNativeAsync(5000);
                Logger.LogEvent(string.Format("Read Connection Type Characteristic {0}", bytes[0]),
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
                await Task.Delay(200);
                
            }
            else
            {
                Logger.LogEvent("Could not read: Connection Type Characteristic",
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
            }

            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.SSID].DiscoveredCharacteristic != null)
            {
                var bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.SSID].DiscoveredCharacteristic.ReadNativeAsync(5000);
                ApplianceNetworkSettings.SSID = ByteArrayHelper.StringFromBytes(bytes);
                
                Logger.LogEvent("Read SSID: Characteristic",
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
                await Task.Delay(200);
            }
            else
            {
                Logger.LogEvent("Could not read: SSID Characteristic",
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
            }

            // The Wi-Fi password is cleared instead of read, so the user must enter it again
            // before a write.
            ApplianceNetworkSettings.WifiPassword = string.Empty;

            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPStaticIP].DiscoveredCharacteristic != null)
            {
                var bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPStaticIP].DiscoveredCharacteristic.ReadNativeAsync(5000);
                // Only a first byte equal to 0x01 counts as true; for example 0x01 leads to reads
                // of the static IP, netmask, gateway and both DNS servers, while 0x00 skips all
                // five and keeps whatever the cached settings held.
                var DHCP = bytes[0].Equals((byte)0x01) ? true : false;
                bytes = null;
                Logger.LogEvent(string.Format("Read DHCP Config {0}", DHCP),
                    "ReadAllCharacteristicsFromAppliance",
                    typeof(DialogConnectingToApplianceViewModel).ToString());

                if (DHCP)
                {

                  await Task.Delay(200);

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.StaticIP].DiscoveredCharacteristic != null)
                  {
                      bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticIP].DiscoveredCharacteristic.ReadNativeAsync(5000);
                      // The bytes are put through ToLittleEndian before ReadIpFromByteArray turns
                      // them into the address text; the netmask, gateway, DNS and proxy addresses
                      // below are decoded the same way.
                      ApplianceNetworkSettings.StaticIP = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                      Logger.LogEvent(string.Format("Read Static IP Characteristic {0}", ApplianceNetworkSettings.StaticIP),
                                      "ReadAllCharacteristicsFromAppliance",
                                      typeof(DialogConnectingToApplianceViewModel).ToString());
                      await Task.Delay(200);
                  }
                  else
                  {
                      Logger.LogEvent("Could not read: Static IP Characteristic",
                                      "ReadAllCharacteristicsFromAppliance",
                                      typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.StaticNetmask].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticNetmask].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.StaticIPSubnet = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Static Netmask Characteristic {0}", ApplianceNetworkSettings.StaticIPSubnet),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Static Netmask Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.StaticGateway].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticGateway].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.StaticIPGateway = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Static Gateway Characteristic {0}", ApplianceNetworkSettings.StaticIPGateway),
                        "ReadAllCharacteristicsFromAppliance",
                        typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Static Gateway Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_1].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_1].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.DnsServer1 = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Static DNS 1 Characteristic {0}", ApplianceNetworkSettings.DnsServer1),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Static DNS 1 Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_2].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_2].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.DnsServer2 = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Static DNS 2 Characteristic {0}", ApplianceNetworkSettings.DnsServer2),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Static DNS 2 Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }
                }
            }
            else
            {
                Logger.LogEvent("Could not read: DHCP Static IP Characteristic",
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
            }

            // The proxy flag follows the same rule as the flag above: first byte 0x01 means the
            // proxy server, port and username are read.
            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPManualProxy].DiscoveredCharacteristic != null)
            {
                var bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPManualProxy].DiscoveredCharacteristic.ReadNativeAsync(5000);
                var DHCP = bytes[0].Equals((byte)0x01) ? true : false;
                bytes = null;
                Logger.LogEvent(string.Format("Read DHCP Manual Proxy Config {0}", DHCP),
                    "ReadAllCharacteristicsFromAppliance",
                    typeof(DialogConnectingToApplianceViewModel).ToString());

                if(DHCP)
                {

                  await Task.Delay(200);

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyServer].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyServer].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.ProxyAddress = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Proxy Server Characteristic {0}", ApplianceNetworkSettings.ProxyAddress),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Proxy Server Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPort].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPort].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    // The port is decoded as an unsigned 16-bit value after the same byte-order
                    // step and stored as text.
                    ApplianceNetworkSettings.ProxyPort = ByteArrayHelper.UInt16StringFromBytes(ByteArrayHelper.ToLittleEndian(bytes));
                    Logger.LogEvent(string.Format("Read Proxy Port Characteristic {0}", ApplianceNetworkSettings.ProxyPort),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Proxy Port Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyUsername].DiscoveredCharacteristic != null)
                  {
                    bytes = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyUsername].DiscoveredCharacteristic.ReadNativeAsync(5000);
                    ApplianceNetworkSettings.ProxyUsername = ByteArrayHelper.StringFromBytes(bytes);
                    Logger.LogEvent(string.Format("Read Proxy Username Characteristic {0}", ApplianceNetworkSettings.ProxyUsername),
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                    await Task.Delay(200);
                  }
                  else
                  {
                    Logger.LogEvent("Could not read: Proxy Username Characteristic",
                                    "ReadAllCharacteristicsFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());
                  }

                  // Like the Wi-Fi password, the proxy password is cleared rather than read.
                  ApplianceNetworkSettings.ProxyPassword = string.Empty;
                }
            }
            else
            {
                Logger.LogEvent("Could not read: DHCP Manual Proxy Characteristic",
                                "ReadAllCharacteristicsFromAppliance",
                                typeof(DialogConnectingToApplianceViewModel).ToString());
            }

            await Task.Delay(200);

            // Stored under the same key the write flow reads in OnNavigatedTo, so a later write
            // dialog starts from these values and any user edits.
            await BlobCache.InMemory.InsertObject("ApplianceBLENetworkSettings", ApplianceNetworkSettings);

            result = true;
            return result;
        }

        /// <summary>
        /// Raised by the adapter after the 30 s scan limit. It stops the scan and removes both
        /// handlers; it closes with BLEScanTimeout only if no device matched, because after a match
        /// BleAdapter_DeviceDiscovered decides the outcome. Errors here are logged only.
        /// </summary>
        async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            try
            {
                if (BLECache.BLEAdapter.IsScanning)
                    BLECache.BLEAdapter.StopScanningForDevices();

                UnregisterEvents();

                if (BLEDevice == null)
                {
                    Logger.LogEvent("Scan timeout - closing dialog",
                                    "BLEAdapter_ScanTimeoutElapsed",
                                    typeof(DialogConnectingToApplianceViewModel).ToString());

                    await CloseDialogWithResult(ConnectToApplianceResult.BLEScanTimeout);
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex,
                                    "BLEAdapter_ScanTimeoutElapsed",
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id);
            }
        }

        /// <summary>
        /// Both removals are in one try with an empty catch, so a failure such as a missing adapter
        /// is ignored; a failure on the first removal also skips the second.
        /// </summary>
        void UnregisterEvents()
        {
            try
            {
                Logger.LogEvent("Unregistering events for device discovered and scan timeout",
                                "UnregisterEvents",
                                typeof(DialogConnectingToApplianceViewModel).ToString());

                BLECache.BLEAdapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                BLECache.BLEAdapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;

            }
            catch 
            {
            }
        }
        #endregion

        #region Write Characteristics
        /// <summary>
        /// Maps the target device's characteristics and writes the settings; polling then continues
        /// on a timer after this method has returned. An exception from either step closes the
        /// dialog with BLEError.
        /// </summary>
        async Task StartWritingCharacteristics()
        {
            try
            {
                Progress = 25;
                await Task.Delay(300);

                // Must run before writing, since every write goes through an entry's
                // DiscoveredCharacteristic.
                await MapWithLocalBleCharacterictics();

                Progress = 35;
                await Task.Delay(300);

                await WriteCharacteristicsToAppliance();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, 
                                    "StartWritingCharacteristics", 
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id);

                await CloseDialogWithResult(ConnectToApplianceResult.BLEError);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Needs a device paired by an earlier flow in BLECache.TargetBLEDevice and throws if there
        /// is none. Only the service with the literal UUID below is kept, and each of its
        /// characteristics is matched to a _bleConfig entry by full Guid, or failing that by
        /// Guid16Bit, both compared as text ignoring case.
        /// </summary>
        async Task MapWithLocalBleCharacterictics()
        {
            if (BLECache.BLEAdapter == null)
                BLECache.BLEAdapter = DependencyService.Get<IAdapter>(DependencyFetchTarget.GlobalInstance);

            if (BLECache.TargetBLEDevice == null)
                throw new Exception("BLE Error - Target device is null");
                        
            var services = await BLECache.TargetBLEDevice.GetServicesNativeAsync();
            services = services.Where(x => x.Uuid == "00005000-0000-1000-8000-00805f9b34fb").ToList();
            
            foreach (var service in services)
            {
                var characteristics = await service.GetCharacteristicsNativeAsync();

                if (characteristics != null)
                {
                    foreach (var bleCharacteristic in characteristics)
                    {
                        // SingleOrDefault throws if more than one entry matches the same UUID, so
                        // each entry's Guid must be unique in the table.
                        var localCharacteristic = _bleConfig.BleCharacteristics.SingleOrDefault(c => string.Equals(c.Guid.ToString(), bleCharacteristic.Uuid.ToString(), StringComparison.OrdinalIgnoreCase));
                        
                        if (localCharacteristic == null)
                        {
                            localCharacteristic = _bleConfig.BleCharacteristics.SingleOrDefault(c => string.Equals(c.Guid16Bit.ToString(), bleCharacteristic.Uuid.ToString(), StringComparison.OrdinalIgnoreCase));
                        }
                        if (localCharacteristic != null)
                        {
                            // An entry that is already mapped keeps its first characteristic, so
                            // calling this again does not replace earlier mappings.
                            if (localCharacteristic.DiscoveredCharacteristic == null)
                            {
                                localCharacteristic.DiscoveredCharacteristic = bleCharacteristic;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires the target device to be Connected. It then writes eleven settings in a fixed
        /// order (SSID, password, static IP, netmask, gateway, two DNS servers, proxy server, port,
        /// username, password), each trimmed and with 200 ms between writes. Finally it sends
        /// status 2000 to the connection-state characteristic and starts polling.
        /// </summary>
        async Task WriteCharacteristicsToAppliance()
        {
            if (BLECache.TargetBLEDevice.State != BLEDeviceState.Connected)
            {
                throw new Exception("BLE Device is not connected");
            }

            Progress = 50;
            ProgressLabel = LanguageResources.WritingValues;

            // Strings are encoded with GetByteArrayForString, addresses with
            // GetByteArrayForIPAddress and the port with GetByteArrayForU16Int, the counterparts
            // of the decoders used when reading.
            _bleConfig.BleCharacteristics[BleCharaceracteristics.SSID].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForString(ApplianceNetworkSettings.SSID.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.Password].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForString(ApplianceNetworkSettings.WifiPassword.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticIP].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.StaticIP.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticNetmask].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.StaticIPSubnet.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticGateway].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.StaticIPGateway.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_1].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.DnsServer1.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_2].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.DnsServer2.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyServer].DiscoveredCharacteristic
                    .Write(ByteArrayHelper.GetByteArrayForIPAddress(ApplianceNetworkSettings.ProxyAddress.Trim()));


            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPort].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForU16Int(ApplianceNetworkSettings.ProxyPort.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyUsername].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForString(ApplianceNetworkSettings.ProxyUsername.Trim()));

            await Task.Delay(200);

            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPassword].DiscoveredCharacteristic
                        .Write(ByteArrayHelper.GetByteArrayForString(ApplianceNetworkSettings.ProxyPassword.Trim()));

            // When the connection-state characteristic has not been mapped, a 3 s pause comes
            // before the check that decides between sending the request and throwing.
            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionStateRequest].DiscoveredCharacteristic == null)
            {
                await Task.Delay(3000);
            }

            if (_bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionStateRequest].DiscoveredCharacteristic != null)
            {
                /*****
                 * Because the appliance needs to restart the BLE connection after first reboot.
                 * The first thing our code needs to do is wait 6 seconds after recieving a write to the BleCharaceracteristics.ConnectionStateRequest.
                 * In the time waited nothing should happen.
                 * After the initial wait we need to read the "BleCharaceracteristics.ConnectionStatus" string until we recieve an exit code.
                 * The exit codes are:
                 * 400: Onboarding completed (Text to display: "Activating")
                 * 1000: SSID Check completed
                 * 0: Connection successful (Text to display: "Your Heater is now contected to your WiFi network")
                 * 2000: Reboot process started (BLE should be disconnected here)
                 * Any error code notification (Text to display: "BLE Error Code: <Error Code> - <Description>"). Full list of errors codes in the black book.
                 * ****/

                Progress = 60;

                ushort statusCode = 2000;
                // BitConverter gives the two bytes of 2000 (0x07D0) in machine order, which is
                // 0xD0 0x07 on a little-endian CPU, and they pass through ToLittleEndian before
                // being written.
                var bytes = ByteArrayHelper.ToLittleEndian(BitConverter.GetBytes(statusCode));

                await Task.Delay(300);
                
                _bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionStateRequest].DiscoveredCharacteristic.Write(bytes);

                // With this wait, the 2 s pause below and the 10 s timer, the first status read
                // comes about 18 s after the request is written.
                await Task.Delay(6000);

                Progress = 70;
                ProgressLabel = LanguageResources.Connecting;

                await Task.Delay(2000);

                // Both are reset just before polling so that the two-minute limit and the 302
                // count apply to this polling run only.
                _TimerStartTime = DateTime.Now;
                _ErrorCount = 0;

                // Returns at once; the outcome is decided later by the timer callbacks, which
                // close the dialog themselves.
                InitializeReccursiveReadOfCharacteristicsFromAppliance();

            }
            else
            {
                // Goes up to StartWritingCharacteristics, which reports BLEError.
                throw new Exception("BLE Write error - ConnectionStatus characteristic is null");
            }
        }

        /// <summary>
        /// Each call arms a one-shot timer (the callback returns false) that fires after 10 s and
        /// starts one status read on a background task; only if the read asks to continue is the
        /// next timer armed, so at most one read is pending at a time and reads are at least 10 s
        /// apart.
        /// </summary>
        void InitializeReccursiveReadOfCharacteristicsFromAppliance()
        {
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    bool continueReadLoop = await ReadConnectionCharacteristicFromAppliance();
                    if (continueReadLoop)
                    {
                        InitializeReccursiveReadOfCharacteristicsFromAppliance();
                    }
                });

                return false; 
            });
        }

        /// <summary>
        /// One poll. It returns true to keep polling and false once it has closed the dialog. It
        /// checks the two-minute limit and the connection before reading, and any exception while
        /// reading is logged and treated as "keep polling".
        /// </summary>
        async Task<bool> ReadConnectionCharacteristicFromAppliance()
        {
            try
            {
                _LoopCount++;

                // With instant reads, polls fall at about 10, 20, … 120 s; 120 s is not over two
                // minutes, so the thirteenth poll, at about 130 s, closes with BLETimeout.
                if (DateTime.Now.Subtract(_TimerStartTime).TotalMinutes > 2)
                {
                    await CloseDialogWithResult(ConnectToApplianceResult.BLETimeout);
                    return false;
                }

                // A device that is no longer connected ends polling with BLEConnectionLost before
                // any read is tried.
                if (BLECache.TargetBLEDevice.State != BLEDeviceState.Connected)
                {
                    await CloseDialogWithResult(ConnectToApplianceResult.BLEConnectionLost);
                    return false;
                }

                // The status is read back from the same characteristic that the 2000 request was
                // written to.
                var sCode = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ConnectionStateRequest].DiscoveredCharacteristic.ReadNativeAsync(5000);
                // The two bytes go through ToLittleEndian and are decoded as a UInt16; for example
                // bytes 0xD0 0x07 give 2000 on a little-endian CPU.
                var statusCode = BitConverter.ToUInt16(ByteArrayHelper.ToLittleEndian(sCode), 0);

                // 2000 means the appliance is still in the reboot phase, so polling goes on and
                // only the label changes.
                if (statusCode == 2000)
                {
                    UpdateProgressLabelForLongRunningConnect();
                    return true;
                }
                else
                {
                    var result = await ProcessConnectionStatusResultFromAppliance(statusCode);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex,
                                    "ReadConnectionCharacteristicFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id);
                // A failed read counts as still in progress; only the time limit or a lost
                // connection stops polling in that case.
                UpdateProgressLabelForLongRunningConnect();

                return true;
            }
        }

        /// <summary>
        /// Chooses the label from the poll count and posts the change to the UI thread because it
        /// is called from a background task: polls 1, 6 and 10 show Connecting; 2, 7 and 11
        /// StillConnecting; 3, 8 and 12 PleaseWait; 4 and 9 ShouldntTakeLong. Other counts, such as
        /// 5 or 13, leave the label as it is.
        /// </summary>
        void UpdateProgressLabelForLongRunningConnect()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {

                if (_LoopCount == 1 || _LoopCount == 6 || _LoopCount == 10)
                    ProgressLabel = LanguageResources.Connecting;
                if (_LoopCount == 2 || _LoopCount == 7 || _LoopCount == 11)
                    ProgressLabel = LanguageResources.StillConnecting;
                if (_LoopCount == 3 || _LoopCount == 8 || _LoopCount == 12)
                    ProgressLabel = LanguageResources.PleaseWait;
                if (_LoopCount == 4 || _LoopCount == 9)
                    ProgressLabel = LanguageResources.ShouldntTakeLong;
            });
        }

        /// <summary>
        /// Turns a status code other than 2000 into "keep polling" (true) or a closed dialog
        /// (false). 400 and 1000 keep polling, 0 closes with success, 302 is tolerated twice, and
        /// every other code closes with BLEError after being logged.
        /// </summary>
        async Task<bool> ProcessConnectionStatusResultFromAppliance(Int32 statusCode)
        {
            bool resultWasError = false;
            bool continueReadLoop = true;

            switch (statusCode)
            {
                // 400 moves the dialog to 80% with the Activating label, then pauses 1 s before
                // polling continues.
                case 400:
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Progress = 80;
                        ProgressLabel = LanguageResources.Activating;
                    });
                    Task.Delay(1000).Wait();
                    break;
                // 0 shows 100% and Connected for 2 s before the dialog closes with
                // ConnectionSucceeded.
                case 0:
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Progress = 100;
                        ProgressLabel = LanguageResources.Connected;
                    });
                    Task.Delay(2000).Wait();
                    continueReadLoop = false;
                    resultWasError = false;
                    break;

                // These codes, like the group below and any unlisted code, end polling at once as
                // an error; they are kept as separate groups here but are handled the same way.
                case 201:
                case 202:
                case 203:
                case 204:
                case 205:
                    continueReadLoop = false;
                    resultWasError = true;
                    break;
                case 101:
                case 102:
                case 301:
                case 303:
                    continueReadLoop = false;
                    resultWasError = true;
                    break;
                case 302:
                    // _ErrorCount counts 302 replies across the whole run, not just consecutive
                    // ones; for example the sequence 302, 400, 302, 302 ends with an error on the
                    // third 302.
                    _ErrorCount++;
                    if (_ErrorCount == 1)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            ProgressLabel = LanguageResources.StillConnecting;
                        });
                    }
                    if (_ErrorCount == 2)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            ProgressLabel = LanguageResources.ShouldntTakeLong;
                        });
                    }
                    if (_ErrorCount > 2)
                    {
                        continueReadLoop = false;
                        resultWasError = true;
                    }
                    break;
                // 1000 keeps polling without changing the progress or the label.
                case 1000:
                    break;
                default:
                    continueReadLoop = false;
                    resultWasError = true;
                    break;

            }

            // Only a stopping code reaches this branch. Errors are logged with their numeric code
            // before closing with BLEError, and the returned value tells the timer loop whether to
            // arm the next poll.
            if (continueReadLoop == false)
            {
                if (resultWasError)
                {
                    Logger.LogException(new Exception(string.Format("BLE Error - Status Code {0} returned from appliance.", statusCode)),
                                    "ProcessConnectionStatusResultFromAppliance",
                                    typeof(DialogConnectingToApplianceViewModel).ToString(),
                                    AddApplianceRequest?.Id);

                    await CloseDialogWithResult(ConnectToApplianceResult.BLEError);
                }
                else
                {
                    await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                }
            }

            return continueReadLoop;
        }

        #endregion
    }
}
