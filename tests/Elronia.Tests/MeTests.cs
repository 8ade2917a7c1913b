using System;
using System.Threading;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The jobs of the Me tab and its Settings and About pages, on one phone: its own data folder, a user, and
    // the screen of Screen (Peer.cs).
    [Collection(nameof(ElroniaDatabaseTests))]
    public class MeTests
    {
        public MeTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            DependencyService.Register<IToastNotification, ToastNotification_Droid>();
            DependencyService.Register<IDeviceInformation, DeviceInformation_Droid>();
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            Screen.Show();
            App.User = new User { JidUser = ChatTests.NewPhone() };
            App.ElroniaDB.AddUser(App.User);
        }

        static void WaitUntil(Func<bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(10); !done() && DateTime.UtcNow < end; Thread.Sleep(50)) { }
        }

        // Feedback: an empty message is refused; a message is sent to the AppServer with the user's number.
        [Fact]
        public void FeedbackIsSentToTheAppServerUnlessItIsEmpty()
        {
            var feedback = new FeedbackViewModel { AdditionalFeedback = "  " };
            feedback.HandleSubmitButtonClicked();
            WaitUntil(() => Screen.HasNotice(AppResources.EnterFeedback));
            Assert.True(Screen.HasNotice(AppResources.EnterFeedback));

            string message = "The map is slow " + Guid.NewGuid().ToString("N");
            feedback.AdditionalFeedback = message;
            feedback.HandleSubmitButtonClicked();
            WaitUntil(() => feedback.AdditionalFeedback == "");
            Assert.Contains("feedback from " + App.User.JidUser + ": " + message, AppServerLog.Text());
            Assert.True(Screen.HasNotice(AppResources.FeedbackSent));
        }

        // The rating prompt that the chat list asks for on each start: offered on the third launch, then again only a week
        // after the last time, and never once the user rated. Each answer is kept in the database.
        [Fact]
        public void TheRatingPromptIsOfferedOnTheThirdLaunchAndWeeklyUntilTheUserRates()
        {
            App.AppRating = new AppRating(); // as App.Initialize makes it on the first start
            App.ElroniaDB.AddAppRating(App.AppRating);
            string prompt = "action sheet: " + AppResources.AreYouEnjoyingElroNia;
            bool Offered(int launch, string answer)
            {
                Settings.AppLaunchCount = launch.ToString();
                Screen.Answers["action sheet"] = answer;
                int before = Screen.Count(prompt);
                DependencyService.Get<IDeviceInformation>().RequestAppRatingReview(false);
                Thread.Sleep(300);
                return Screen.Count(prompt) > before;
            }

            Assert.False(Offered(2, AppResources.Cancel));
            Assert.True(Offered(3, AppResources.Cancel));
            var kept = App.ElroniaDB.GetAppRating();
            Assert.False(kept.DidRate);
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - kept.LastRequestReviewTimestamp, 0, 10_000);

            Assert.False(Offered(4, AppResources.Cancel));
            App.AppRating.LastRequestReviewTimestamp -= (long)TimeSpan.FromDays(8).TotalMilliseconds;
            Assert.True(Offered(5, AppResources.ConfirmEnjoyElroNia));
            Assert.True(App.ElroniaDB.GetAppRating().DidRate);
            Assert.True(Screen.HasNotice("market://details?id="));
            Assert.False(Offered(6, AppResources.Cancel));
        }
    }
}
