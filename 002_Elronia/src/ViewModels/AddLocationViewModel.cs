using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Elronia.Data;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for adding one of the user's addresses (home, work, ...). The address is typed
    /// as province, city and street for mainland China and looked up with Baidu's place search,
    /// or typed in one line for other countries and looked up with Google's places; the user picks
    /// the place found, which is then saved on the server (addresses@) and on the phone.
    /// </summary>
    public class AddLocationViewModel : BaseViewModel
    {
        const int DESCRIPTION_MAX_LENGTH_VALUE = 20;
        const int ADDRESS_MAX_LENGTH_VALUE = 100;

        /// <summary>
        /// At most this many places are offered to choose from.
        /// </summary>
        const int MAX_SEARCH_RESULTS = 10;

        /// <summary>
        /// How long saving waits for the server's answer.
        /// </summary>
        const int SAVE_TIMEOUT_SECONDS = 15;

        /// <summary>
        /// Mainland China's provinces, autonomous regions and municipalities with their cities and
        /// prefectures, in Chinese as the place search expects them.
        /// </summary>
        static readonly Dictionary<string, string> ChinaCities = new Dictionary<string, string>
        {
            { "北京", "北京" },
            { "天津", "天津" },
            { "上海", "上海" },
            { "重庆", "重庆" },
            { "河北", "石家庄,唐山,秦皇岛,邯郸,邢台,保定,张家口,承德,沧州,廊坊,衡水" },
            { "山西", "太原,大同,阳泉,长治,晋城,朔州,晋中,运城,忻州,临汾,吕梁" },
            { "内蒙古", "呼和浩特,包头,乌海,赤峰,通辽,鄂尔多斯,呼伦贝尔,巴彦淖尔,乌兰察布,兴安盟,锡林郭勒盟,阿拉善盟" },
            { "辽宁", "沈阳,大连,鞍山,抚顺,本溪,丹东,锦州,营口,阜新,辽阳,盘锦,铁岭,朝阳,葫芦岛" },
            { "吉林", "长春,吉林,四平,辽源,通化,白山,松原,白城,延边" },
            { "黑龙江", "哈尔滨,齐齐哈尔,鸡西,鹤岗,双鸭山,大庆,伊春,佳木斯,七台河,牡丹江,黑河,绥化,大兴安岭" },
            { "江苏", "南京,无锡,徐州,常州,苏州,南通,连云港,淮安,盐城,扬州,镇江,泰州,宿迁" },
            { "浙江", "杭州,宁波,温州,嘉兴,湖州,绍兴,金华,衢州,舟山,台州,丽水" },
            { "安徽", "合肥,芜湖,蚌埠,淮南,马鞍山,淮北,铜陵,安庆,黄山,滁州,阜阳,宿州,六安,亳州,池州,宣城" },
            { "福建", "福州,厦门,莆田,三明,泉州,漳州,南平,龙岩,宁德" },
            { "江西", "南昌,景德镇,萍乡,九江,新余,鹰潭,赣州,吉安,宜春,抚州,上饶" },
            { "山东", "济南,青岛,淄博,枣庄,东营,烟台,潍坊,济宁,泰安,威海,日照,临沂,德州,聊城,滨州,菏泽" },
            { "河南", "郑州,开封,洛阳,平顶山,安阳,鹤壁,新乡,焦作,濮阳,许昌,漯河,三门峡,南阳,商丘,信阳,周口,驻马店,济源" },
            { "湖北", "武汉,黄石,十堰,宜昌,襄阳,鄂州,荆门,孝感,荆州,黄冈,咸宁,随州,恩施,仙桃,潜江,天门,神农架" },
            { "湖南", "长沙,株洲,湘潭,衡阳,邵阳,岳阳,常德,张家界,益阳,郴州,永州,怀化,娄底,湘西" },
            { "广东", "广州,韶关,深圳,珠海,汕头,佛山,江门,湛江,茂名,肇庆,惠州,梅州,汕尾,河源,阳江,清远,东莞,中山,潮州,揭阳,云浮" },
            { "广西", "南宁,柳州,桂林,梧州,北海,防城港,钦州,贵港,玉林,百色,贺州,河池,来宾,崇左" },
            { "海南", "海口,三亚,三沙,儋州" },
            { "四川", "成都,自贡,攀枝花,泸州,德阳,绵阳,广元,遂宁,内江,乐山,南充,眉山,宜宾,广安,达州,雅安,巴中,资阳,阿坝,甘孜,凉山" },
            { "贵州", "贵阳,六盘水,遵义,安顺,毕节,铜仁,黔西南,黔东南,黔南" },
            { "云南", "昆明,曲靖,玉溪,保山,昭通,丽江,普洱,临沧,楚雄,红河,文山,西双版纳,大理,德宏,怒江,迪庆" },
            { "西藏", "拉萨,日喀则,昌都,林芝,山南,那曲,阿里" },
            { "陕西", "西安,铜川,宝鸡,咸阳,渭南,延安,汉中,榆林,安康,商洛" },
            { "甘肃", "兰州,嘉峪关,金昌,白银,天水,武威,张掖,平凉,酒泉,庆阳,定西,陇南,临夏,甘南" },
            { "青海", "西宁,海东,海北,黄南,海南,果洛,玉树,海西" },
            { "宁夏", "银川,石嘴山,吴忠,固原,中卫" },
            { "新疆", "乌鲁木齐,克拉玛依,吐鲁番,哈密,昌吉,博尔塔拉,巴音郭楞,阿克苏,克孜勒苏,喀什,和田,伊犁,塔城,阿勒泰,石河子" },
        };

        /// <summary>
        /// A place that the search found.
        /// </summary>
        class FoundPlace
        {
            public string Name;
            public string Address;
            public double Latitude;
            public double Longitude;
            public string GooglePlaceId;
        }

        readonly Dictionary<string, LocationType> _locationTypes;

        string _locationTypeString;
        string _description = string.Empty;
        string _country;
        string _fullAddress = string.Empty;
        string _province;
        string _city;
        string _detailedAddress = string.Empty;
        List<string> _cityList = new List<string>();
        bool _areEntriesEnabled = true;
        bool _isSearchButtonEnabled;

        public AddLocationViewModel()
        {
            // One address of each kind: the kinds saved already are not offered.
            _locationTypes = new Dictionary<string, LocationType>
            {
                { AppResources.LocationTypeHome, LocationType.Home },
                { AppResources.LocationTypeWork, LocationType.Work },
                { AppResources.LocationTypeSchool, LocationType.School },
                { AppResources.LocationTypeFrequentlyVisited, LocationType.FrequentlyVisited },
                { AppResources.Other, LocationType.Other },
            };
            LocationTypesList = _locationTypes
                .Where(x => !LocationManager.Instance.Locations.Any(l => l.LocType == x.Value))
                .Select(x => x.Key)
                .ToList();

            var countryCodes = new CountryCodes();
            CountryList = new List<string> { AppResources.MainlandChina };
            CountryList.AddRange(countryCodes.CountryList.Where(x => x != AppResources.China));

            ProvinceList = ChinaCities.Keys.ToList();

            int userCountryCode;
            if (App.User != null && int.TryParse(App.User.CountryCode, out userCountryCode) && userCountryCode != 86)
            {
                _country = countryCodes.GetCountryNameFromCode(userCountryCode);
            }
            if (string.IsNullOrWhiteSpace(_country) || _country == AppResources.China || !CountryList.Contains(_country))
            {
                _country = AppResources.MainlandChina;
            }
        }

        #region Properties

        public int DESCRIPTION_MAX_LENGTH { get { return DESCRIPTION_MAX_LENGTH_VALUE; } }

        public int ADDRESS_MAX_LENGTH { get { return ADDRESS_MAX_LENGTH_VALUE; } }

        public List<string> LocationTypesList { get; private set; }

        public string LocationTypeString
        {
            get { return _locationTypeString; }
            set
            {
                _locationTypeString = value;
                OnPropertyChanged(nameof(LocationTypeString));
                UpdateIsSearchButtonEnabled();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public List<string> CountryList { get; private set; }

        /// <summary>
        /// The picker's index of Country, both ways.
        /// </summary>
        public int CountryPickerSelectedIndex
        {
            get { return CountryList.IndexOf(_country); }
            set
            {
                if (value >= 0 && value < CountryList.Count && CountryList[value] != _country)
                {
                    Country = CountryList[value];
                }
            }
        }

        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                OnPropertyChanged(nameof(Country));
                OnPropertyChanged(nameof(CountryPickerSelectedIndex));
                UpdateIsSearchButtonEnabled();
            }
        }

        /// <summary>
        /// The address in one line, for countries other than mainland China.
        /// </summary>
        public string FullAddress
        {
            get { return _fullAddress; }
            set
            {
                _fullAddress = value;
                OnPropertyChanged(nameof(FullAddress));
                UpdateIsSearchButtonEnabled();
            }
        }

        public List<string> ProvinceList { get; private set; }

        /// <summary>
        /// Choosing a province offers its cities, and the city chosen before is cleared.
        /// </summary>
        public string Province
        {
            get { return _province; }
            set
            {
                _province = value;
                OnPropertyChanged(nameof(Province));

                string cities;
                CityList = (value != null && ChinaCities.TryGetValue(value, out cities)) ? cities.Split(',').ToList() : new List<string>();
                City = CityList.Count == 1 ? CityList[0] : null;
                OnPropertyChanged(nameof(IsCityPickerAndAllEntriesEnabled));
            }
        }

        public List<string> CityList
        {
            get { return _cityList; }
            private set
            {
                _cityList = value;
                OnPropertyChanged(nameof(CityList));
            }
        }

        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged(nameof(City));
                UpdateIsSearchButtonEnabled();
            }
        }

        /// <summary>
        /// District, street and number, for mainland China.
        /// </summary>
        public string DetailedAddress
        {
            get { return _detailedAddress; }
            set
            {
                _detailedAddress = value;
                OnPropertyChanged(nameof(DetailedAddress));
                UpdateIsSearchButtonEnabled();
            }
        }

        public bool AreEntriesEnabled
        {
            get { return _areEntriesEnabled; }
            set
            {
                _areEntriesEnabled = value;
                OnPropertyChanged(nameof(AreEntriesEnabled));
                OnPropertyChanged(nameof(IsCityPickerAndAllEntriesEnabled));
            }
        }

        /// <summary>
        /// The city can be chosen once a province is.
        /// </summary>
        public bool IsCityPickerAndAllEntriesEnabled
        {
            get { return _areEntriesEnabled && !string.IsNullOrWhiteSpace(_province); }
        }

        public bool IsSearchButtonEnabled
        {
            get { return _isSearchButtonEnabled; }
            set
            {
                _isSearchButtonEnabled = value;
                OnPropertyChanged(nameof(IsSearchButtonEnabled));
            }
        }

        bool IsMainlandChina
        {
            get { return _country == AppResources.MainlandChina; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Searches the address, lets the user pick the place and saves it. The page locks the
        /// button and the entries before calling this; they are unlocked again unless the address
        /// was saved and the page closed.
        /// </summary>
        public async void HandleSubmitButtonClicked()
        {
            bool didSave = false;
            try
            {
                if (!HasCompleteAddress())
                {
                    return;
                }

                if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() != XMPPState.Success)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NetworkUnconnected, 2);
                    return;
                }

                IsBusy = true;

                List<FoundPlace> places = IsMainlandChina ? await SearchChina() : await SearchOtherCountry();
                if (places.Count == 0)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.AddressNotFound, 2);
                    return;
                }

                FoundPlace place = await ChoosePlace(places);
                if (place == null)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(place.GooglePlaceId) && !await FillGooglePlaceCoordinates(place))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.AddressNotFound, 2);
                    return;
                }

                didSave = await SaveLocation(place);
                if (didSave)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AddLocationViewModel - HandleSubmitButtonClicked ERROR: " + ex.ToString());
            }
            finally
            {
                IsBusy = false;
                if (!didSave)
                {
                    AreEntriesEnabled = true;
                    UpdateIsSearchButtonEnabled();
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A kind of address, and for mainland China a province, a city and a detailed address,
        /// else the address line.
        /// </summary>
        bool HasCompleteAddress()
        {
            if (string.IsNullOrWhiteSpace(_locationTypeString) || string.IsNullOrWhiteSpace(_country))
            {
                return false;
            }

            if (IsMainlandChina)
            {
                return !string.IsNullOrWhiteSpace(_province) && !string.IsNullOrWhiteSpace(_city) && !string.IsNullOrWhiteSpace(_detailedAddress);
            }

            return !string.IsNullOrWhiteSpace(_fullAddress);
        }

        void UpdateIsSearchButtonEnabled()
        {
            IsSearchButtonEnabled = !IsBusy && HasCompleteAddress();
        }

        async Task<List<FoundPlace>> SearchChina()
        {
            var places = new List<FoundPlace>();

            // A municipality is its own city, so its name is not repeated.
            string query = (_province == _city ? _city : _province + _city) + _detailedAddress.Trim();
            var response = await BaiduMapsHelper.QueryByAddress(query);
            if (response != null && response.status == 0 && response.results != null)
            {
                foreach (var result in response.results.Where(x => x.location != null).Take(MAX_SEARCH_RESULTS))
                {
                    places.Add(new FoundPlace
                    {
                        Name = result.name,
                        Address = result.address,
                        Latitude = result.location.lat,
                        Longitude = result.location.lng
                    });
                }
            }

            return places;
        }

        async Task<List<FoundPlace>> SearchOtherCountry()
        {
            var places = new List<FoundPlace>();

            // A failed search finds nothing, as Baidu's does.
            GooglePlaceAutoCompleteResult result = null;
            try
            {
                result = await new GoogleMapHelper().GetPlaces(_fullAddress.Trim() + ", " + _country.Substring(0, _country.LastIndexOf(' ')));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AddLocationViewModel - SearchOtherCountry ERROR: " + ex.ToString());
            }
            if (result?.AutoCompletePlaces != null)
            {
                foreach (var prediction in result.AutoCompletePlaces.Where(x => !string.IsNullOrWhiteSpace(x.PlaceId)).Take(MAX_SEARCH_RESULTS))
                {
                    places.Add(new FoundPlace
                    {
                        Name = prediction.StructuredFormatting?.MainText ?? prediction.Description,
                        Address = prediction.Description,
                        GooglePlaceId = prediction.PlaceId
                    });
                }
            }

            return places;
        }

        /// <summary>
        /// Google's search gives places without coordinates; the chosen one is looked up.
        /// </summary>
        async Task<bool> FillGooglePlaceCoordinates(FoundPlace place)
        {
            var details = await new GoogleMapHelper().GetPlaceDetails(place.GooglePlaceId);
            var location = details?.Result?.Geometry?.Location;
            if (location == null)
            {
                return false;
            }

            place.Latitude = location.Latitude;
            place.Longitude = location.Longitude;
            if (!string.IsNullOrWhiteSpace(details.Result.FormattedAddress))
            {
                place.Address = details.Result.FormattedAddress;
            }
            return true;
        }

        /// <summary>
        /// One place is taken as it is; from several the user picks one, or none by cancelling.
        /// </summary>
        async Task<FoundPlace> ChoosePlace(List<FoundPlace> places)
        {
            if (places.Count == 1)
            {
                return places[0];
            }

            var labels = places.Select((x, i) => string.Format("{0}. {1}", i + 1, string.IsNullOrWhiteSpace(x.Address) ? x.Name : x.Name + " - " + x.Address)).ToArray();
            string choice = await Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseAddress, AppResources.Cancel, null, labels);
            int index = Array.IndexOf(labels, choice);

            return index < 0 ? null : places[index];
        }

        /// <summary>
        /// Stored on the phone only after the server has it; no answer within the time allowed
        /// counts as a failure. The description typed (or else the kind's name) describes the
        /// address; the place's name is kept as its name.
        /// </summary>
        async Task<bool> SaveLocation(FoundPlace place)
        {
            var completion = new TaskCompletionSource<bool>();

            string description = string.IsNullOrWhiteSpace(_description) ? _locationTypeString : _description.Trim();
            var location = new Location
            {
                BaiduName = string.IsNullOrWhiteSpace(place.Name) ? place.Address : place.Name,
                Description = description.Length > DESCRIPTION_MAX_LENGTH_VALUE ? description.Substring(0, DESCRIPTION_MAX_LENGTH_VALUE) : description,
                Latitude = place.Latitude,
                Longitude = place.Longitude,
                Type = (int)_locationTypes[_locationTypeString],
                IsVerified = false
            };

            App.XmppHelper.AddAddress(location, (s, success) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // An answer after the time allowed is not stored: the page has told the
                        // user that saving failed.
                        if (success && !completion.Task.IsCompleted)
                        {
                            location.IsSavedOnServer = true;
                            App.ElroniaDB.AddLocation(location);
                            LocationManager.Instance.Locations.Add(location);
                        }
                        completion.TrySetResult(success);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("AddLocationViewModel - SaveLocation ERROR: " + ex.ToString());
                        completion.TrySetResult(false);
                    }
                });
            });

            var finished = await Task.WhenAny(completion.Task, Task.Delay(TimeSpan.FromSeconds(SAVE_TIMEOUT_SECONDS)));
            completion.TrySetResult(false);
            return finished == completion.Task && completion.Task.Result;
        }

        #endregion
    }
}
