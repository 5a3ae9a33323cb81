/*
 * Drives the app end to end through Session helpers: each test starts or logs in, types into and
 * taps controls by name, then checks the page now shown, the last alert, the saved app properties
 * and the server's records, read with s.Get or changed with s.Send as another device would.
 * Expected alert strings hold the alert's title and message joined by a bar, with nothing after
 * the bar when the message is empty.
 */
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class AppTests
    {
        [Fact]
        public void StartOpensLoginWithSavedServerUrlElseDefault()
        {
            using var s = new Session();
            s.Start();
            Assert.Equal("Login", Shown.Title);
            Assert.Equal("http://api.sample-host.example/", Find<Entry>("serverUrlEntry").Text);

            Phone.Run(() => App.SetAppProperty("serverurl", s.Url));
            s.Start();
            Assert.Equal(s.Url, Find<Entry>("serverUrlEntry").Text);
        }

        [Fact]
        public void LoginChecksUrlAndPasswordThenSyncsAndOpensMainPage()
        {
            using var s = new Session();
            s.Start();
            Type("serverUrlEntry", "");
            Tap("loginButton");
            Assert.Equal("Server Url is empty|", LastAlert);
            Type("serverUrlEntry", "ftp://host/");
            Tap("loginButton");
            Assert.Equal("Invalid Server Url|ftp://host/", LastAlert);
            // the app's routes go under the typed URL's path, and a missing one is an error
            Type("serverUrlEntry", s.Url + "nothere");
            Type("usernameEntry", "mkt");
            Type("passwordEntry", "mkt123");
            Tap("loginButton");
            // The login request goes to the typed URL plus the route, so the unknown path comes
            // back as the NotFound status name in the alert.
            Assert.Equal("Error|NotFound", LastAlert);
            Type("serverUrlEntry", s.Url);
            Type("usernameEntry", "mkt");
            Type("passwordEntry", "wrong");
            Tap("loginButton");
            Assert.Equal("Login Error|Invalid user name or password", LastAlert);
            Assert.IsType<LoginPage>(Shown);

            Type("passwordEntry", "mkt123");
            Tap("loginButton");

            // A good login replaces Application.Current.MainPage with a three-tab MainPage; the
            // other tests pick Absensi and Settings by their indexes 1 and 2 in this order.
            var main = Assert.IsType<MainPage>(Application.Current.MainPage);
            Assert.Equal(new[] { "Form", "Absensi", "Settings" }, main.Children.Select(x => x.Title));
            Assert.Equal(s.Url, App.GetAppProperty("serverurl"));
            Assert.Equal("mkt", App.CurrentUser.UserName);
            // AssignmentTests relies on this 14 for its reserve date.
            Assert.Equal(14, App.PSReserveMaxDay);
        }

        [Fact]
        public void ProjectsListTheUsersProjectsAndOpenTheFormList()
        {
            using var s = new Session();
            s.Login("mkt", "mkt123");
            Assert.IsType<ProjectListPage>(Shown);
            // Names are sorted before comparing, so the order in which the server sends projects
            // does not matter.
            Assert.Equal(new[] { "Griya Asri", "Taman Indah" }, Items("listView").Cast<ProjectItem>().Select(x => x.ProjectName).OrderBy(x => x));

            Select("listView", x => ((ProjectItem)x).ProjectName == "Griya Asri");
            Assert.IsType<FormListPage>(Shown);
        }

        [Fact]
        public void SettingsTellOfUpdatesSyncChangePasswordSaveUrlAndLogout()
        {
            using var s = new Session();
            s.Login("mkt", "mkt123");
            var main = (TabbedPage)Application.Current.MainPage;
            Phone.Run(() => main.CurrentPage = main.Children[2]);
            Assert.IsType<SettingsPage>(Shown);
            Assert.Equal("mkt", Find<Label>("userIDLabel").Text);
            Assert.Equal(s.Url, Find<Entry>("serverUrlEntry").Text);
            Assert.Equal("", Find<Label>("syncdbMessageLabel").Text);

            // another device changes a password: the user list is new
            s.Send(HttpMethod.Put, "spv", "spv123", "users/password", new { UserName = "spv", Password = "spv456" });
            // The message is empty right after login; leaving Settings and coming back is what
            // makes the page look again, and it now reports the password change as an update.
            Phone.Run(() => main.CurrentPage = main.Children[0]);
            Phone.Run(() => main.CurrentPage = main.Children[2]);
            Assert.Equal("New update is available. Please click the SyncDB", Find<Label>("syncdbMessageLabel").Text);

            Tap("syncdbButton");
            Assert.IsType<SyncDBPage>(Shown);
            Assert.True(Find<Button>("closeButton").IsVisible);
            Assert.StartsWith("User/Supervisor List (updated)", Find<Label>("messageLabel3").Text);
            Assert.Equal("Stock", Find<Label>("messageLabel4").Text);
            Tap("closeButton");
            Assert.Equal("", Find<Label>("syncdbMessageLabel").Text);

            Tap("changePwdButton");
            Type("passwordEntry", "mkt456");
            Tap("changeButton");
            Assert.Equal("|Password berhasil diubah", LastAlert);
            Assert.IsType<SettingsPage>(Shown);
            // The new password is proved on the server by logging in with it, and the local user
            // keeps it too.
            Assert.Equal("mkt", (string)s.Get("mkt", "mkt456", "userlogin")["UserName"]);
            Assert.Equal("mkt456", App.CurrentUser.Password);

            // The spaces around the typed URL are trimmed before it is set as RestUrl and stored.
            Type("serverUrlEntry", " http://127.0.0.1:9/ ");
            Tap("saveButton");
            Assert.Equal("http://127.0.0.1:9/", App.RestUrl);
            Assert.Equal("http://127.0.0.1:9/", App.GetAppProperty("serverurl"));

            // A true answer is queued ahead of the tap, and the logout is then expected to go
            // through, clearing the user and the local projects.
            Phone.AlertAnswers.Enqueue(true);
            Tap("logoutButton");
            Assert.StartsWith("Logout|", LastAlert);
            Assert.IsType<LoginPage>(Shown);
            Assert.Null(App.CurrentUser);
            Session.Do(async () => Assert.Empty(await App.AppDataRepository.GetProjectsAsync()));
        }

        [Fact]
        public void NotificationMessageIsShown()
        {
            using var s = new Session();
            s.Login("mkt", "mkt123");
            // A message on the NotificationMessagingCenterKey channel must surface as an alert
            // titled Message Received.
            Phone.Run(() => MessagingCenter.Send<object, string>(new object(), "NotificationMessagingCenterKey", "Unit A-01 disetujui"));
            Assert.Equal("Message Received|Unit A-01 disetujui", LastAlert);
        }
    }
}
