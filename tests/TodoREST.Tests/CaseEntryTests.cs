/*
 * Drives the case-entry screens from login to delete through the Session helpers. Each test
 * creates a Session, points the static Constants URLs at that session's server, restarts the app
 * and puts the login page in front. It then types, taps and picks as a user would and checks the
 * pages and list items the server's answers produce. The Constants fields are static, so every
 * test must set them again before starting the app, overwriting whatever an earlier test left. The
 * first test covers login, adding, a failed save, editing and deleting; the second checks that
 * free text stays with the choice it was typed for.
 */
using System.Linq;
using TodoREST.Models;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class CaseEntryTests
    {
        static void PointConstantsAt(Session s)
        {
            string api = s.Url + "medtag2016/api/projects/{0}/";
            Constants.TokenUrl = s.Url + "api/token";
            Constants.RestUrl = api + "cases/{1}/mobile_entries";
            Constants.DeleteUrl = api + "cases/{1}/mobile_entries/{2}";
            // DeleteUrl and UpdateUrl get the same template; only the HTTP method used with them
            // can tell them apart.
            Constants.UpdateUrl = api + "cases/{1}/mobile_entries/{2}";
            Constants.PlaceUrl = api + "app_choices/place";
            Constants.PlacePartnerUrl = api + "app_choices/place_partner";
            Constants.CommunicationPartnerUrl = api + "app_choices/communication_partner";
            Constants.MediaTypeUrl = api + "app_choices/media_type";
        }

        /// <summary>
        /// Starts the app with the case-entry servers on the stand-in and shows the case login.
        /// </summary>
        static void OpenCaseLogin(Session s)
        {
            // The URLs are set before the app starts, so nothing it does while starting reads a
            // URL left by a previous test.
            PointConstantsAt(s);
            s.Start();
            // Like every UI change in these tests, the main page is replaced through Phone.Run, so
            // it happens on the app's UI loop.
            Phone.Run(() => Application.Current.MainPage = new NavigationPage(new Views.LoginPage()));
        }

        /// <summary>
        /// The case-entry pickers have no names, so they are reached by position inside a named
        /// StackLayout. As these tests use them, children 0 and 1 are pickers and child 2 is the
        /// free-text Entry. An index past the children throws ArgumentOutOfRangeException, and a
        /// child that is not a Picker throws InvalidCastException.
        /// </summary>
        static Picker PickerIn(string stack, int index)
        {
            return (Picker)Find<StackLayout>(stack).Children[index];
        }

        [Fact]
        public void CaseLoginListsAddsEditsAndDeletesEntries()
        {
            using var s = new Session();
            OpenCaseLogin(s);
            // A numeric case number with a wrong password must leave the login page with "Login
            // failed" in its message label.
            Type("usernameEntry", "7");
            Type("passwordEntry", "wrong");
            Tap(ButtonWithText("Login"));
            Assert.Equal("Login failed", Find<Label>("messageLabel").Text);
            // With a case number that is not digits, only the stopped activity indicator is
            // checked, so the page must end the attempt in either case.
            Type("usernameEntry", "sieben");
            Tap(ButtonWithText("Login"));
            Assert.False(Find<ActivityIndicator>("active").IsRunning);

            Type("usernameEntry", "7");
            Type("passwordEntry", "case7");
            Tap(ButtonWithText("Login"));
            // Only the correct pair reaches the list, which must hold exactly the one entry the
            // server has for case 7.
            Assert.IsType<TodoListPage>(Shown);
            Assert.Equal("Erster Eintrag", Items("listView").Cast<TodoItem>().Single().content);

            // The first toolbar item opens an empty entry page.
            Activate(Shown.ToolbarItems[0]);
            Assert.IsType<TodoItemPage>(Shown);
            Phone.Run(() => PickerIn("stack2", 0).SelectedItem = "Zuhause");
            Phone.Run(() => PickerIn("stack2", 1).SelectedItem = "Andere");
            Phone.Run(() => ((Entry)Find<StackLayout>("stack2").Children[2]).Text = "Garten");
            Type("content", "Zweiter Eintrag");
            // RestUrl is sent to a path the server is not expected to serve, so the save fails.
            // The alert must appear and the page must stay open with its input. Restoring the
            // saved template then lets the same page save on the second tap.
            string entriesUrl = Constants.RestUrl;
            Constants.RestUrl = s.Url + "nothere/{0}/{1}";
            Tap(ButtonWithText("Speichern"));
            Assert.Equal("Speichern fehlgeschlagen|", LastAlert);
            Assert.IsType<TodoItemPage>(Shown);
            Constants.RestUrl = entriesUrl;
            Tap(ButtonWithText("Speichern"));
            Assert.IsType<TodoListPage>(Shown);
            TodoItem added = Items("listView").Cast<TodoItem>().Single(x => x.content == "Zweiter Eintrag");
            // The test expects 12 as the id of the place picked above, with the text from the
            // third child kept in placeText.
            Assert.Equal(12, added.placeChoice.id);
            Assert.Equal("Garten", added.placeText);

            // Selecting a row opens it for editing, with both place pickers filled from the stored
            // entry.
            Select("listView", x => ((TodoItem)x).content == "Erster Eintrag");
            Assert.Equal("Zuhause", PickerIn("stack2", 0).SelectedItem);
            Assert.Equal("Küche", PickerIn("stack2", 1).SelectedItem);
            Type("content", "Geändert");
            Tap(ButtonWithText("Speichern"));
            // The edit must replace the content while keeping the row's place id, 11 for this
            // entry.
            Assert.Contains(Items("listView").Cast<TodoItem>(), x => x.content == "Geändert" && x.placeChoice.id == 11);

            // Deleting the edited row must leave only the row added above.
            Select("listView", x => ((TodoItem)x).content == "Geändert");
            Tap(ButtonWithText("Löschen"));
            Assert.Equal(new[] { "Zweiter Eintrag" }, Items("listView").Cast<TodoItem>().Select(x => x.content));
        }

        [Fact]
        public void CaseEntryTextsStayWithTheirChoices()
        {
            using var s = new Session();
            OpenCaseLogin(s);
            // a case number over 32767, whose token payload holds URL-safe base64 characters
            Type("usernameEntry", "40007");
            Type("passwordEntry", "case40007");
            Tap(ButtonWithText("Login"));
            Assert.IsType<TodoListPage>(Shown);
            // Logging in stores the case's project in the app properties; for this case it must be
            // 3.
            Assert.Equal(3, Application.Current.Properties["Project"]);

            Activate(Shown.ToolbarItems[0]);
            // A media type with free text is picked first and then replaced. Both the text and the
            // "Andere App" choice must drop away, leaving only the new choice's id.
            Phone.Run(() => PickerIn("stack1", 0).SelectedItem = "Smartphone");
            Phone.Run(() => PickerIn("stack1", 1).SelectedItem = "Andere App");
            Phone.Run(() => ((Entry)Find<StackLayout>("stack1").Children[2]).Text = "Podcast");
            Phone.Run(() => PickerIn("stack1", 0).SelectedItem = "Fernsehen");
            Phone.Run(() => PickerIn("stack3", 0).SelectedItem = "Privat");
            Phone.Run(() => PickerIn("stack3", 1).SelectedItem = "Andere");
            Phone.Run(() => ((Entry)Find<StackLayout>("stack3").Children[2]).Text = "Nachbar");
            Type("content", "Ohne Ort");
            Tap(ButtonWithText("Speichern"));
            // The place pickers are never touched, so placeChoice must stay null rather than
            // become an empty choice.
            TodoItem added = Items("listView").Cast<TodoItem>().Single();
            Assert.Equal(42, added.mediaTypeChoice.id);
            Assert.Null(added.mediaTypeText);
            Assert.Null(added.placeChoice);

            // Reopening and saving again must keep the partner text, both in its Entry and in the
            // listed item.
            Select("listView", x => true);
            Assert.Equal("Nachbar", ((Entry)Find<StackLayout>("stack3").Children[2]).Text);
            Tap(ButtonWithText("Speichern"));
            Assert.Equal("Nachbar", Items("listView").Cast<TodoItem>().Single().communicationPartnerText);
        }
    }
}
