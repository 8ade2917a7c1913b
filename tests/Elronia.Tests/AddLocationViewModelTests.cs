using Elronia.Resx;
using Elronia.ViewModels;
using Xunit;

namespace Elronia.Tests
{
    /// <summary>
    /// The address form of My Addresses (J19): when the search may start.
    /// </summary>
    public class AddLocationViewModelTests
    {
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
}
