/*
 * Backs a picker dialog that fills one list according to the picker type passed on navigation: a
 * fixed country list parsed from inline JSON, time zones read from the local Akavache cache and
 * refreshed from the API service when the cached copy is older than a day, or one site's schedules
 * read from the cache alone. OnNavigatedTo sets the title, chooses the source and then tries to
 * preselect an entry from any passed country, time zone or schedule value, keeping
 * SelectedListItem and SelectedListItemIndex in step. IsRefreshing is raised when a picker type
 * arrives and is cleared by whichever loading path finishes, including its error paths. The OK
 * command hands the selected item and the picker type back to the previous page. Cancel goes back
 * with no parameters, and both commands use CanNavigate so that overlapping taps cannot start a
 * second navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Newtonsoft.Json;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// The list and selection are filled only from OnNavigatedTo and the helpers it calls, and the
    /// two commands end the dialog. ListItems is replaced by a new collection on every load instead
    /// of being edited in place. A view must therefore follow the property rather than hold on to
    /// one collection instance.
    /// </summary>
    public class DialogSFPickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by GetTimezonesFromServer, which the cache calls when the time zone list is
        /// due for a refresh. The country and schedule lists never reach the API from this class.
        /// </summary>
        private readonly IAPIService _apiService;

        /// <summary>
        /// The commands are built here, but the title and list stay empty until OnNavigatedTo runs,
        /// because the picker type arrives only with the navigation parameters.
        /// </summary>
        public DialogSFPickerViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOkCommand);
        }

        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }

        /// <summary>
        /// Set once per picker type from the localized resources in OnNavigatedTo. The schedule
        /// case sets it after reading siteId.
        /// </summary>
        private string _Title;

        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        /// <summary>
        /// Records which list was loaded and is returned with the OK result, so the page that
        /// opened the dialog can tell which picker the selected item belongs to.
        /// </summary>
        private PickerType _PickerType;

        public PickerType PickerType
        {
            get => _PickerType;
            set => SetProperty(ref _PickerType, value);
        }

        /// <summary>
        /// Set true when a picker type arrives. It is cleared at the end of the country case, in
        /// the time zone callback and its error handler, at the end of GetSchedules, and in every
        /// catch block that wraps a load, so a busy indicator ends even on failure.
        /// </summary>
        private bool _IsRefreshing;

        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// Null until the first load. The selection lookups in OnNavigatedTo sit inside try blocks,
        /// so a still-null list there leaves the selection untouched instead of failing the
        /// navigation.
        /// </summary>
        private ObservableCollection<ListItem> _ListItems;

        public ObservableCollection<ListItem> ListItems
        {
            get => _ListItems;
            set => SetProperty(ref _ListItems, value);
        }

        /// <summary>
        /// This is the value the OK command returns. It stays null when no passed value matched an
        /// entry and nothing else has set it.
        /// </summary>
        private ListItem _SelectedListItem;
        public ListItem SelectedListItem
        {
            get => _SelectedListItem;
            set => SetProperty(ref _SelectedListItem, value);
        }

        /// <summary>
        /// Position of SelectedListItem within ListItems. Every preselection in this class sets
        /// both values together, so a view may bind to either one.
        /// </summary>
        private int _SelectedListItemIndex;
        public int SelectedListItemIndex
        {
            get => _SelectedListItemIndex;
            set => SetProperty(ref _SelectedListItemIndex, value);
        }

        /// <summary>
        /// Runs as async void, so the navigation does not wait for it. For schedules, the awaited
        /// load finishes before the preselection steps further down. For time zones, the list
        /// arrives later in a subscription callback, after those steps have already run. Without a
        /// pickerType parameter nothing is loaded and the dialog stays empty.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("pickerType"))
                {
                    // Raised before any load so a busy state shows while data arrives. Each case
                    // below, or the helper it calls, clears it again.
                    IsRefreshing = true;
                    PickerType = parameters.GetValue<PickerType>("pickerType");

                    // Each case sets Title and fills ListItems. Only the schedule case awaits its
                    // load; the time zone case starts one and returns at once.
                    switch (PickerType)
                    {
                        case PickerType.Country:
                            Title = LanguageResources.SelectYourCountry;
                            // The country list is a fixed JSON array parsed again on every
                            // navigation. Json.NET's reader accepts the single-quoted strings and
                            // unquoted property names used here, and each object maps to
                            // ListItem's DisplayName and Id. Entries keep the array's order, so
                            // the two written first appear ahead of the alphabetical run.
                            List<ListItem> data = JsonConvert.DeserializeObject<List<ListItem>>(@"[{DisplayName: 'Ireland', Id: 'IE'},
                                            {DisplayName: 'United Kingdom', Id: 'UK'},
                                            {DisplayName: 'Afghanistan', Id: 'AF'},
                                            {DisplayName: 'Åland Islands', Id: 'AX'}, 
                                             {DisplayName: 'Albania', Id: 'AL'}, 
                                             {DisplayName: 'Algeria', Id: 'DZ'}, 
                                             {DisplayName: 'American Samoa', Id: 'AS'}, 
                                             {DisplayName: 'Andorra', Id: 'AD'}, 
                                             {DisplayName: 'Angola', Id: 'AO'}, 
                                              {DisplayName: 'Anguilla', Id: 'AI'}, 
                                              {DisplayName: 'Antarctica', Id: 'AQ'}, 
                                              {DisplayName: 'Antigua and Barbuda', Id: 'AG'}, 
                                              {DisplayName: 'Argentina', Id: 'AR'}, 
                                              {DisplayName: 'Armenia', Id: 'AM'}, 
                                              {DisplayName: 'Aruba', Id: 'AW'}, 
                                              {DisplayName: 'Australia', Id: 'AU'}, 
                                              {DisplayName: 'Austria', Id: 'AT'}, 
                                              {DisplayName: 'Azerbaijan', Id: 'AZ'}, 
                                              {DisplayName: 'Bahamas', Id: 'BS'}, 
                                              {DisplayName: 'Bahrain', Id: 'BH'}, 
                                              {DisplayName: 'Bangladesh', Id: 'BD'}, 
                                              {DisplayName: 'Barbados', Id: 'BB'}, 
                                              {DisplayName: 'Belarus', Id: 'BY'}, 
                                              {DisplayName: 'Belgium', Id: 'BE'}, 
                                              {DisplayName: 'Belize', Id: 'BZ'}, 
                                              {DisplayName: 'Benin', Id: 'BJ'}, 
                                              {DisplayName: 'Bermuda', Id: 'BM'}, 
                                              {DisplayName: 'Bhutan', Id: 'BT'}, 
                                              {DisplayName: 'Bolivia', Id: 'BO'}, 
                                              {DisplayName: 'Bosnia and Herzegovina', Id: 'BA'}, 
                                              {DisplayName: 'Botswana', Id: 'BW'}, 
                                              {DisplayName: 'Bouvet Island', Id: 'BV'}, 
                                              {DisplayName: 'Brazil', Id: 'BR'}, 
                                              {DisplayName: 'British Indian Ocean Territory', Id: 'IO'}, 
                                              {DisplayName: 'Brunei Darussalam', Id: 'BN'}, 
                                              {DisplayName: 'Bulgaria', Id: 'BG'}, 
                                              {DisplayName: 'Burkina Faso', Id: 'BF'}, 
                                              {DisplayName: 'Burundi', Id: 'BI'}, 
                                              {DisplayName: 'Cambodia', Id: 'KH'}, 
                                              {DisplayName: 'Cameroon', Id: 'CM'}, 
                                              {DisplayName: 'Canada', Id: 'CA'}, 
                                              {DisplayName: 'Cape Verde', Id: 'CV'}, 
                                              {DisplayName: 'Cayman Islands', Id: 'KY'}, 
                                              {DisplayName: 'Central African Republic', Id: 'CF'}, 
                                              {DisplayName: 'Chad', Id: 'TD'}, 
                                              {DisplayName: 'Chile', Id: 'CL'}, 
                                              {DisplayName: 'China', Id: 'CN'}, 
                                              {DisplayName: 'Christmas Island', Id: 'CX'}, 
                                              {DisplayName: 'Cocos (Keeling) Islands', Id: 'CC'}, 
                                              {DisplayName: 'Colombia', Id: 'CO'}, 
                                              {DisplayName: 'Comoros', Id: 'KM'}, 
                                              {DisplayName: 'Congo', Id: 'CG'}, 
                                              {DisplayName: 'Congo, The Democratic Republic of the', Id: 'CD'}, 
                                              {DisplayName: 'Cook Islands', Id: 'CK'}, 
                                              {DisplayName: 'Costa Rica', Id: 'CR'}, 
                                              {DisplayName: 'Cote D\'Ivoire', Id: 'CI'}, 
                                              {DisplayName: 'Croatia', Id: 'HR'}, 
                                              {DisplayName: 'Cuba', Id: 'CU'}, 
                                              {DisplayName: 'Cyprus', Id: 'CY'}, 
                                              {DisplayName: 'Czech Republic', Id: 'CZ'}, 
                                              {DisplayName: 'Denmark', Id: 'DK'}, 
                                              {DisplayName: 'Djibouti', Id: 'DJ'}, 
                                              {DisplayName: 'Dominica', Id: 'DM'}, 
                                              {DisplayName: 'Dominican Republic', Id: 'DO'}, 
                                              {DisplayName: 'Ecuador', Id: 'EC'}, 
                                              {DisplayName: 'Egypt', Id: 'EG'}, 
                                              {DisplayName: 'El Salvador', Id: 'SV'}, 
                                              {DisplayName: 'Equatorial Guinea', Id: 'GQ'}, 
                                              {DisplayName: 'Eritrea', Id: 'ER'}, 
                                              {DisplayName: 'Estonia', Id: 'EE'}, 
                                              {DisplayName: 'Ethiopia', Id: 'ET'}, 
                                              {DisplayName: 'Falkland Islands (Malvinas)', Id: 'FK'}, 
                                              {DisplayName: 'Faroe Islands', Id: 'FO'}, 
                                              {DisplayName: 'Fiji', Id: 'FJ'}, 
                                              {DisplayName: 'Finland', Id: 'FI'}, 
                                              {DisplayName: 'France', Id: 'FR'}, 
                                              {DisplayName: 'French Guiana', Id: 'GF'}, 
                                              {DisplayName: 'French Polynesia', Id: 'PF'}, 
                                              {DisplayName: 'French Southern Territories', Id: 'TF'}, 
                                              {DisplayName: 'Gabon', Id: 'GA'}, 
                                              {DisplayName: 'Gambia', Id: 'GM'}, 
                                              {DisplayName: 'Georgia', Id: 'GE'}, 
                                              {DisplayName: 'Germany', Id: 'DE'}, 
                                              {DisplayName: 'Ghana', Id: 'GH'}, 
                                              {DisplayName: 'Gibraltar', Id: 'GI'}, 
                                              {DisplayName: 'Greece', Id: 'GR'}, 
                                              {DisplayName: 'Greenland', Id: 'GL'}, 
                                              {DisplayName: 'Grenada', Id: 'GD'}, 
                                              {DisplayName: 'Guadeloupe', Id: 'GP'}, 
                                              {DisplayName: 'Guam', Id: 'GU'}, 
                                              {DisplayName: 'Guatemala', Id: 'GT'}, 
                                              {DisplayName: 'Guernsey', Id: 'GG'}, 
                                              {DisplayName: 'Guinea', Id: 'GN'}, 
                                              {DisplayName: 'Guinea-Bissau', Id: 'GW'}, 
                                              {DisplayName: 'Guyana', Id: 'GY'}, 
                                              {DisplayName: 'Haiti', Id: 'HT'}, 
                                              {DisplayName: 'Heard Island and Mcdonald Islands', Id: 'HM'}, 
                                              {DisplayName: 'Holy See (Vatican City State)', Id: 'VA'}, 
                                              {DisplayName: 'Honduras', Id: 'HN'}, 
                                              {DisplayName: 'Hong Kong', Id: 'HK'}, 
                                              {DisplayName: 'Hungary', Id: 'HU'}, 
                                              {DisplayName: 'Iceland', Id: 'IS'}, 
                                              {DisplayName: 'India', Id: 'IN'}, 
                                              {DisplayName: 'Indonesia', Id: 'ID'}, 
                                              {DisplayName: 'Iran, Islamic Republic Of', Id: 'IR'}, 
                                              {DisplayName: 'Iraq', Id: 'IQ'}, 
                                              {DisplayName: 'Isle of Man', Id: 'IM'}, 
                                              {DisplayName: 'Israel', Id: 'IL'}, 
                                              {DisplayName: 'Italy', Id: 'IT'}, 
                                              {DisplayName: 'Jamaica', Id: 'JM'}, 
                                              {DisplayName: 'Japan', Id: 'JP'}, 
                                              {DisplayName: 'Jersey', Id: 'JE'}, 
                                              {DisplayName: 'Jordan', Id: 'JO'}, 
                                              {DisplayName: 'Kazakhstan', Id: 'KZ'}, 
                                              {DisplayName: 'Kenya', Id: 'KE'}, 
                                              {DisplayName: 'Kiribati', Id: 'KI'}, 
                                              {DisplayName: 'Korea, Democratic People\'s Republic of', Id: 'KP'}, 
                                              {DisplayName: 'Korea, Republic of', Id: 'KR'}, 
                                              {DisplayName: 'Kuwait', Id: 'KW'}, 
                                              {DisplayName: 'Kyrgyzstan', Id: 'KG'}, 
                                              {DisplayName: 'Lao People\'s Democratic Republic', Id: 'LA'}, 
                                              {DisplayName: 'Latvia', Id: 'LV'}, 
                                              {DisplayName: 'Lebanon', Id: 'LB'}, 
                                              {DisplayName: 'Lesotho', Id: 'LS'}, 
                                              {DisplayName: 'Liberia', Id: 'LR'}, 
                                              {DisplayName: 'Libyan Arab Jamahiriya', Id: 'LY'}, 
                                              {DisplayName: 'Liechtenstein', Id: 'LI'}, 
                                              {DisplayName: 'Lithuania', Id: 'LT'}, 
                                              {DisplayName: 'Luxembourg', Id: 'LU'}, 
                                              {DisplayName: 'Macao', Id: 'MO'}, 
                                              {DisplayName: 'Macedonia, The Former Yugoslav Republic of', Id: 'MK'}, 
                                              {DisplayName: 'Madagascar', Id: 'MG'}, 
                                              {DisplayName: 'Malawi', Id: 'MW'}, 
                                              {DisplayName: 'Malaysia', Id: 'MY'}, 
                                              {DisplayName: 'Maldives', Id: 'MV'}, 
                                              {DisplayName: 'Mali', Id: 'ML'}, 
                                              {DisplayName: 'Malta', Id: 'MT'}, 
                                              {DisplayName: 'Marshall Islands', Id: 'MH'}, 
                                              {DisplayName: 'Martinique', Id: 'MQ'}, 
                                              {DisplayName: 'Mauritania', Id: 'MR'}, 
                                              {DisplayName: 'Mauritius', Id: 'MU'}, 
                                              {DisplayName: 'Mayotte', Id: 'YT'}, 
                                              {DisplayName: 'Mexico', Id: 'MX'}, 
                                              {DisplayName: 'Micronesia, Federated States of', Id: 'FM'}, 
                                              {DisplayName: 'Moldova, Republic of', Id: 'MD'}, 
                                              {DisplayName: 'Monaco', Id: 'MC'}, 
                                              {DisplayName: 'Mongolia', Id: 'MN'}, 
                                              {DisplayName: 'Montserrat', Id: 'MS'}, 
                                              {DisplayName: 'Morocco', Id: 'MA'}, 
                                              {DisplayName: 'Mozambique', Id: 'MZ'}, 
                                              {DisplayName: 'Myanmar', Id: 'MM'}, 
                                              {DisplayName: 'Namibia', Id: 'NA'}, 
                                              {DisplayName: 'Nauru', Id: 'NR'}, 
                                              {DisplayName: 'Nepal', Id: 'NP'}, 
                                              {DisplayName: 'Netherlands', Id: 'NL'}, 
                                              {DisplayName: 'Netherlands Antilles', Id: 'AN'}, 
                                              {DisplayName: 'New Caledonia', Id: 'NC'}, 
                                              {DisplayName: 'New Zealand', Id: 'NZ'}, 
                                              {DisplayName: 'Nicaragua', Id: 'NI'}, 
                                              {DisplayName: 'Niger', Id: 'NE'}, 
                                              {DisplayName: 'Nigeria', Id: 'NG'}, 
                                              {DisplayName: 'Niue', Id: 'NU'}, 
                                              {DisplayName: 'Norfolk Island', Id: 'NF'}, 
                                              {DisplayName: 'Northern Mariana Islands', Id: 'MP'}, 
                                              {DisplayName: 'Norway', Id: 'NO'}, 
                                              {DisplayName: 'Oman', Id: 'OM'}, 
                                              {DisplayName: 'Pakistan', Id: 'PK'}, 
                                              {DisplayName: 'Palau', Id: 'PW'}, 
                                              {DisplayName: 'Palestinian Territory, Occupied', Id: 'PS'}, 
                                              {DisplayName: 'Panama', Id: 'PA'}, 
                                              {DisplayName: 'Papua New Guinea', Id: 'PG'}, 
                                              {DisplayName: 'Paraguay', Id: 'PY'}, 
                                              {DisplayName: 'Peru', Id: 'PE'}, 
                                              {DisplayName: 'Philippines', Id: 'PH'}, 
                                              {DisplayName: 'Pitcairn', Id: 'PN'}, 
                                              {DisplayName: 'Poland', Id: 'PL'}, 
                                              {DisplayName: 'Portugal', Id: 'PT'}, 
                                              {DisplayName: 'Puerto Rico', Id: 'PR'}, 
                                              {DisplayName: 'Qatar', Id: 'QA'}, 
                                              {DisplayName: 'Reunion', Id: 'RE'}, 
                                              {DisplayName: 'Romania', Id: 'RO'}, 
                                              {DisplayName: 'Russian Federation', Id: 'RU'}, 
                                              {DisplayName: 'RWANDA', Id: 'RW'}, 
                                              {DisplayName: 'Saint Helena', Id: 'SH'}, 
                                              {DisplayName: 'Saint Kitts and Nevis', Id: 'KN'}, 
                                              {DisplayName: 'Saint Lucia', Id: 'LC'}, 
                                              {DisplayName: 'Saint Pierre and Miquelon', Id: 'PM'}, 
                                              {DisplayName: 'Saint Vincent and the Grenadines', Id: 'VC'}, 
                                              {DisplayName: 'Samoa', Id: 'WS'}, 
                                              {DisplayName: 'San Marino', Id: 'SM'}, 
                                              {DisplayName: 'Sao Tome and Principe', Id: 'ST'}, 
                                              {DisplayName: 'Saudi Arabia', Id: 'SA'}, 
                                              {DisplayName: 'Senegal', Id: 'SN'}, 
                                              {DisplayName: 'Serbia and Montenegro', Id: 'CS'}, 
                                              {DisplayName: 'Seychelles', Id: 'SC'}, 
                                              {DisplayName: 'Sierra Leone', Id: 'SL'}, 
                                              {DisplayName: 'Singapore', Id: 'SG'}, 
                                              {DisplayName: 'Slovakia', Id: 'SK'}, 
                                              {DisplayName: 'Slovenia', Id: 'SI'}, 
                                              {DisplayName: 'Solomon Islands', Id: 'SB'}, 
                                              {DisplayName: 'Somalia', Id: 'SO'}, 
                                              {DisplayName: 'South Africa', Id: 'ZA'}, 
                                              {DisplayName: 'South Georgia and the South Sandwich Islands', Id: 'GS'}, 
                                              {DisplayName: 'Spain', Id: 'ES'}, 
                                              {DisplayName: 'Sri Lanka', Id: 'LK'}, 
                                              {DisplayName: 'Sudan', Id: 'SD'}, 
                                              {DisplayName: 'Suriname', Id: 'SR'}, 
                                              {DisplayName: 'Svalbard and Jan Mayen', Id: 'SJ'}, 
                                              {DisplayName: 'Swaziland', Id: 'SZ'}, 
                                              {DisplayName: 'Sweden', Id: 'SE'}, 
                                              {DisplayName: 'Switzerland', Id: 'CH'}, 
                                              {DisplayName: 'Syrian Arab Republic', Id: 'SY'}, 
                                              {DisplayName: 'Taiwan, Province of China', Id: 'TW'}, 
                                              {DisplayName: 'Tajikistan', Id: 'TJ'}, 
                                              {DisplayName: 'Tanzania, United Republic of', Id: 'TZ'}, 
                                              {DisplayName: 'Thailand', Id: 'TH'}, 
                                              {DisplayName: 'Timor-Leste', Id: 'TL'}, 
                                              {DisplayName: 'Togo', Id: 'TG'}, 
                                              {DisplayName: 'Tokelau', Id: 'TK'}, 
                                              {DisplayName: 'Tonga', Id: 'TO'}, 
                                              {DisplayName: 'Trinidad and Tobago', Id: 'TT'}, 
                                              {DisplayName: 'Tunisia', Id: 'TN'}, 
                                              {DisplayName: 'Turkey', Id: 'TR'}, 
                                              {DisplayName: 'Turkmenistan', Id: 'TM'}, 
                                              {DisplayName: 'Turks and Caicos Islands', Id: 'TC'}, 
                                              {DisplayName: 'Tuvalu', Id: 'TV'}, 
                                              {DisplayName: 'Uganda', Id: 'UG'}, 
                                              {DisplayName: 'Ukraine', Id: 'UA'}, 
                                              {DisplayName: 'United Arab Emirates', Id: 'AE'}, 
                                              {DisplayName: 'United Kingdom', Id: 'GB'}, 
                                              {DisplayName: 'United States', Id: 'US'}, 
                                              {DisplayName: 'United States Minor Outlying Islands', Id: 'UM'}, 
                                              {DisplayName: 'Uruguay', Id: 'UY'}, 
                                              {DisplayName: 'Uzbekistan', Id: 'UZ'}, 
                                              {DisplayName: 'Vanuatu', Id: 'VU'}, 
                                              {DisplayName: 'Venezuela', Id: 'VE'}, 
                                              {DisplayName: 'Vietnam', Id: 'VN'}, 
                                              {DisplayName: 'Virgin Islands, British', Id: 'VG'}, 
                                              {DisplayName: 'Virgin Islands, U.S.', Id: 'VI'}, 
                                              {DisplayName: 'Wallis and Futuna', Id: 'WF'}, 
                                              {DisplayName: 'Western Sahara', Id: 'EH'}, 
                                              {DisplayName: 'Yemen', Id: 'YE'}, 
                                              {DisplayName: 'Zambia', Id: 'ZM'}, 
                                              {DisplayName: 'Zimbabwe', Id: 'ZW'} 
                                            ]");
                            if (ListItems == null)
                                ListItems = new ObservableCollection<ListItem>();
                            // The collection is rebuilt from the parsed list, replacing any
                            // earlier one. The busy flag is cleared straight after because this
                            // case has no asynchronous work.
                            ListItems = new ObservableCollection<ListItem>(data);
                            IsRefreshing = false;
                            break;
                        case PickerType.Timezone:
                            Title = LanguageResources.SelectYourTimezone;

                            // Stays empty unless a value readable as a string is passed under this
                            // key. A failed conversion is swallowed and treated as no selection.
                            string selectedTimeZone = string.Empty;
                            if (parameters.ContainsKey("selectedTimeZone"))
                            {
                                try
                                {
                                    selectedTimeZone = parameters.GetValue<string>("selectedTimeZone");
                                }
                                catch
                                {
                                }
                            }
                            // Returns as soon as the cache subscription is set up, so the list and
                            // its selection arrive later on the main thread. For that reason the
                            // time zone preselection happens inside GetTimezones' callback and not
                            // in the lookups below.
                            GetTimezones(selectedTimeZone);
                            break;
                        case PickerType.Schedules:
                            // siteId limits the schedules to a single site. GetSchedules is
                            // awaited so that ListItems is filled before the selectedSchedule
                            // lookup below runs.
                            Guid siteId = parameters.GetValue<Guid>("siteId");
                            Title = LanguageResources.SelectTheScheduleYouWantToCopy;
                            await GetSchedules(siteId);
                            break;
                    }

                    // Runs for any picker type and matches by DisplayName. FirstOrDefault takes
                    // the first entry whose name equals the passed string, so when two entries
                    // share a name the earlier one is chosen. Any exception, such as ListItems
                    // still being null, is swallowed and keeps the current selection.
                    if (parameters.ContainsKey("selectedCountry"))
                    {
                        try
                        {
                            var selectedCountry = parameters.GetValue<string>("selectedCountry");
                            var selectedListItem = ListItems.FirstOrDefault(x => x.DisplayName == selectedCountry.ToString());
                            if (selectedListItem != null)
                            {
                                SelectedListItem = selectedListItem;
                                SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Matches schedule entries on Id as text. This works because GetSchedules
                    // builds every Id with Guid.ToString() in the same default format. A Guid
                    // absent from the list leaves the selection unchanged. Example: with [None,
                    // Default, A, B] and A's Guid passed, SelectedListItemIndex becomes 2. If A is
                    // also the default schedule, the Default entry at index 1 carries the same Id
                    // and matches first.
                    if (parameters.ContainsKey("selectedSchedule"))
                    {
                        try
                        {
                            var selectedSchedule = parameters.GetValue<Guid>("selectedSchedule");
                            var selectedListItem = ListItems.FirstOrDefault(x => x.Id == selectedSchedule.ToString());
                            if (selectedListItem != null)
                            {
                                SelectedListItem = selectedListItem;
                                SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape the switch, because the selection lookups
                // have their own catches. The busy flag is cleared so the view does not stay in a
                // loading state.
                IsRefreshing = false;
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogSFPickerViewModel).ToString(), "");
            }
        }

        /// <summary>
        /// Builds the schedule list from the locally cached copy only and never calls the API. The
        /// resulting order is a None entry, then a Default entry when any cached schedule is
        /// flagged as default, then the site's schedules sorted by name. Example: site schedules
        /// named B and A with a default present give [None, Default, A, B]; without a default they
        /// give [None, A, B].
        /// </summary>
        private async Task GetSchedules(Guid siteId)
        {
            try
            {
                var cache = BlobCache.LocalMachine;
                // A missing key or a failed read is turned into an empty list by Catch. A first
                // run with nothing cached therefore yields just the None entry instead of an
                // exception.
                List<DirectSchedule> schedules = await cache.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                // A null reaches here only when the cache holds a stored null. That case goes to
                // the else branch and leaves an empty list with no None entry.
                if (schedules != null)
                {
                    // OrderBy on strings uses the default comparer, so the order follows the
                    // current culture's string comparison rather than ordinal order.
                    var schedulesDropDown = schedules.Where(x => x.SiteId == siteId).OrderBy(x => x.ScheduleName).ToList();
                    var list = schedulesDropDown.Select(schedule => new ListItem
                    {
                        DisplayName = schedule.ScheduleName,
                        Id = schedule.Id.ToString()
                    });
                    var data = list.ToList();

                    // The default is searched for in the whole cached list, not only among this
                    // site's schedules. It is inserted at index 0 first, so the later None insert
                    // pushes it to index 1.
                    var defaultSchedule = schedules.FirstOrDefault(x => x.IsDefault);
                    if (defaultSchedule != null)
                        data.Insert(0, new ListItem
                        {
                            DisplayName = LanguageResources.Default24,
                            Id = defaultSchedule.Id.ToString()
                        });

                    // Inserted last at index 0 so None heads the list. Its Id is Guid.Empty as
                    // text, which keeps every entry's Id in the same Guid string format.
                    data.Insert(0, new ListItem
                    {
                        DisplayName = LanguageResources.None,
                        Id = Guid.Empty.ToString()
                    });

                    ListItems = new ObservableCollection<ListItem>(data);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                // Cleared here rather than in a finally, so the catch below clears it separately
                // for the failure path.
                IsRefreshing = false;
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex, "GetSchedules", typeof(DialogSFPickerViewModel).ToString(), "");
            }
        }

        /// <summary>
        /// Reads time zones through Akavache's GetAndFetchLatest. It emits the cached value first
        /// when one exists. Then, if the predicate allows, it fetches from the server, stores the
        /// result under the same key and emits it again. The callback can therefore run twice,
        /// rebuilding ListItems and reapplying the selection each time. The only call in this class
        /// leaves force false, so a refresh depends on age alone.
        /// </summary>
        private void GetTimezones(string selectedTimeZone = "", bool force = false)
        {
            try
            {
                var cache = BlobCache.LocalMachine;
                cache.GetAndFetchLatest("Timezones",
                    async () => await GetTimezonesFromServer(),
                    offset =>
                    {
                        // offset is the time the cached entry was written. Example: an entry
                        // written 30 hours ago gives an elapsed time of 30h, which is above the
                        // 24h limit, so a fetch follows. An entry written 3 hours ago is shown
                        // without a fetch. force set to true would refetch whatever the age.
                        var elapsed = DateTimeOffset.Now - offset;
                        return force == true || elapsed > new TimeSpan(24, 0, 0);
                    }).Subscribe(timezones => Device.BeginInvokeOnMainThread(() => {
                        // The cache holds the server's Timezone items, the shape AddEditSite reads
                        // under the same key; each becomes a ListItem with the Windows zone id in
                        // ExtraInfo. A null result gives an empty list rather than leaving the
                        // previous one in place.
                        if (timezones != null)
                            ListItems = new ObservableCollection<ListItem>(timezones.Select(item => new ListItem
                            {
                                Id = item.Id,
                                DisplayName = item.DisplayName,
                                ExtraInfo = item.TimeZone
                            }));
                        else
                            ListItems = new ObservableCollection<ListItem>();
                        try
                        {
                            // Matches by DisplayName, as the country lookup does. An empty
                            // selectedTimeZone skips the lookup, and a name not in the list leaves
                            // the selection as it was. Because this runs on each emission, a
                            // selection made against the cached list is looked up again in the
                            // fetched one.
                            if (selectedTimeZone != string.Empty)
                            {
                                var selectedListItem = ListItems.FirstOrDefault(x => x.DisplayName == selectedTimeZone.ToString());
                                if (selectedListItem != null)
                                {
                                    SelectedListItem = selectedListItem;
                                    SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                                }
                            }
                        }
                        catch{ }
                        // Cleared after the first emission. When a cached list is shown, the busy
                        // flag therefore drops even though a server fetch may still be running.
                        IsRefreshing = false;
                    }), err => {
                        // Errors from the fetch arrive here, including the NoInternetException
                        // thrown by GetTimezonesFromServer. ListItems is not touched, so a list
                        // already emitted from the cache stays on screen.
                        IsRefreshing = false;
                        HandleError(err, "GetTimezones", typeof(DialogSFPickerViewModel).ToString());
                    }
                );
            }
            catch (Exception ex)
            {
                // Catches only failures raised while setting up the subscription. Later failures
                // go to the error callback above.
                IsRefreshing = false;
                Logger.LogException(ex, "GetTimezones", typeof(DialogSFPickerViewModel).ToString(), "");
            }
        }

        /// <summary>
        /// Called by the cache only when a refresh is due. It throws NoInternetException when there
        /// is no connection, and that exception goes to the subscription's error handler. The list
        /// is returned as the server sends it: AddEditSite caches the same type under "Timezones".
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {
            // Logged before the connectivity check, so an attempt is recorded even when no request
            // is sent.
            Logger.LogEvent(String.Format("Calling API to get Timezones from server"), "GetTimezonesFromServer", typeof(DialogSFPickerViewModel).ToString());

            // Any state other than full internet access, such as local or constrained access,
            // throws before the API is called.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            return await _apiService.GetTimezones();
        }

        /// <summary>
        /// CanNavigate stops a second tap from starting another GoBackAsync while one is running,
        /// and finally reopens it whether navigation succeeded or failed. The result carries
        /// SelectedListItem, which may be null when nothing was chosen, together with PickerType.
        /// </summary>
        private async void ExecuteOkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // These key names must match the ones the opening page reads. The item is
                    // passed as the ListItem object itself, so its Id, DisplayName and, for time
                    // zones, ExtraInfo all reach the caller.
                    var param = new NavigationParameters
                    {
                        { "selectedPickerItem", SelectedListItem },
                        { "pickerType", PickerType }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOkCommand", typeof(DialogSFPickerViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Uses the same CanNavigate guard as OK, but goes back without parameters. The previous
        /// page receives no selected item and no picker type, which is how it can tell a cancel
        /// from a confirmed choice.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteCancelCommand", typeof(DialogSFPickerViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
