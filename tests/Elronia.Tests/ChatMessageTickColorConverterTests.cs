using Elronia.Models;
using Elronia.ValueConverters;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    public class ChatMessageTickColorConverterTests
    {
        // The tick of a sent message shows its receipt state: blue once the other user has it,
        // red on a network error, else the colour the template passes in.
        [Fact]
        public void TickColourFollowsTheMessageReceiptState()
        {
            var converter = new ChatMessageTickColorConverter();
            Assert.Equal(Color.FromHex("#00AFFF"), converter.Convert(NetworkState.ReceivedByUser, typeof(Color), Color.White, null));
            Assert.Equal(Color.Red, converter.Convert(NetworkState.NetworkError, typeof(Color), Color.White, null));
            Assert.Equal(Color.White, converter.Convert(NetworkState.ReceivedByServer, typeof(Color), Color.White, null));
            Assert.Equal(Color.Gray, converter.Convert(NetworkState.ReceivedByServer, typeof(Color), "not a colour", null));
        }
    }
}
