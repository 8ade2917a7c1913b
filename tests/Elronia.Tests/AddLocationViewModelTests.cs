using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Stubs;
using Elronia.ViewModels;
using Elronia.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    /// <summary>
    /// The address form of My Addresses: when the search may start; the search on the map services' stand-in
    /// (stubs/Maps, GeoNames' places) and the GPS check. The app's state is static, so the user runs on a Peer.
    /// </summary>
    [Collection("ElroniaDatabaseTests")]
    public class AddLocationViewModelTests
    {
        // A new user in Hong Kong searches a district: a misspelt one is not found; Sha Tin is found and saved as the
        // home address. A position in Mong Kok (7 km away) does not verify it; one in Sha Tin (within 1500 m) does.
        [Fact]
        public void AHomeAddressFoundByItsDistrictIsVerifiedByAPositionThere()
        {
            var user = new Peer("address-user", typeof(AddressUser));
            user.Text("Start", "852" + Random.Shared.Next(50_000_000, 99_999_999), "pw");
            user.WaitFor("IsConnected");

            user.Call("Search", "Shaa Tin");
            user.WaitFor("HasToast", AppResources.AddressNotFound);
            user.Call("Search", "Sha Tin");
            user.WaitFor("HasAddress", "Sha Tin");

            user.Call("Verify", "Sha Tin", 22.3193, 114.1694);
            user.WaitFor("HasToast", AppResources.AddressNotVerified);
            user.Call("Verify", "Sha Tin", 22.3870, 114.1950);
            user.WaitFor("HasToast", AppResources.AddressVerified);
            Assert.True((bool)user.Call("IsVerified", "Sha Tin"));
            user.Call("Stop");
        }

        // A location is shared from a chat while the phone gives no position (its use refused): the page can still search.
        [Fact]
        public void TheChatsLocationPageSearchesWithoutAPosition()
        {
            Forms.Init(new Android.App.Activity(), null);
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            Screen.Show();
            App.User = new Models.User { JidUser = "85255990101", CountryCode = "852" };
            PhoneHost.SetPermission("Location", false);
            var page = new GoogleMapSelectLocationPage(new Models.ChatRoom { FriendJidBare = "85255990102@chat-server.example" });
            var viewModel = (GoogleMapSelectLocationViewModel)page.BindingContext;
            for (var end = DateTime.UtcNow.AddSeconds(10); !viewModel.IsSearchBarEnabled && DateTime.UtcNow < end; System.Threading.Thread.Sleep(50)) { }
            Assert.True(viewModel.IsSearchBarEnabled);
        }

        [Fact]
        public void MainlandChinaAddressNeedsProvinceCityAndDetail()
        {
            var viewModel = new AddLocationViewModel();
            viewModel.Country = AppResources.MainlandChina;
            viewModel.LocationTypeString = viewModel.LocationTypesList[0];

            viewModel.Province = "广东";
            Assert.Contains("深圳", viewModel.CityList);
            Assert.True(viewModel.IsCityPickerAndAllEntriesEnabled);
            viewModel.DetailedAddress = "南山区科技园";
            Assert.False(viewModel.IsSearchButtonEnabled);

            viewModel.City = "深圳";
            Assert.True(viewModel.IsSearchButtonEnabled);

            // A municipality is its own city; a new province clears the city chosen before.
            viewModel.Province = "上海";
            Assert.Equal("上海", viewModel.City);
            viewModel.Province = "河北";
            Assert.Null(viewModel.City);
            Assert.False(viewModel.IsSearchButtonEnabled);
        }

        [Fact]
        public void OtherCountryAddressNeedsTheAddressLineAndAKind()
        {
            var viewModel = new AddLocationViewModel();
            viewModel.Country = AppResources.UnitedKingdom;
            viewModel.FullAddress = "10 Downing Street, London";
            Assert.False(viewModel.IsSearchButtonEnabled);

            viewModel.LocationTypeString = viewModel.LocationTypesList[0];
            Assert.True(viewModel.IsSearchButtonEnabled);

            viewModel.FullAddress = " ";
            Assert.False(viewModel.IsSearchButtonEnabled);
        }
    }

    /// <summary>A ChatUser in Hong Kong who adds addresses on the Add Address page and verifies them as My Addresses does,
    /// and sees the phone's toasts.</summary>
    public class AddressUser : ChatUser
    {
        public void Search(string address)
        {
            App.User.CountryCode = "852";
            var page = new AddLocationPage();
            Application.Current.MainPage.Navigation.PushAsync(page).Wait();
            var viewModel = (AddLocationViewModel)page.BindingContext;
            viewModel.LocationTypeString = AppResources.LocationTypeHome;
            viewModel.FullAddress = address;
            viewModel.HandleSubmitButtonClicked();
        }

        public bool HasToast(string text) => Screen.HasNotice("toast: " + text);

        public bool HasAddress(string name) => LocationManager.Instance.Locations.Any(x => x.BaiduName == name);

        public void Verify(string name, double lat, double lng)
        {
            PhoneHost.SetPermission("Location", true);
            PhoneHost.Location = (lat, lng);
            new MyAddressesViewModel().VerifyAddress(name);
        }

        public bool IsVerified(string name) => LocationManager.Instance.Locations.Single(x => x.BaiduName == name).IsVerified;
    }
}
