/*
 * Gives each test a fresh app data folder and a fresh StubServer. It wraps Phone with helpers that
 * find named elements on the page shown, change them and wait through Phone.Run. The constructor's
 * order matters: XDG_DATA_HOME is set before the app starts, and the server is started before Url
 * is read from it. Dispose stops the server and removes the folder. The helpers are static because
 * Phone's current page is static, and the assembly attribute turns off parallel tests so no two
 * sessions share that page, the environment variable or Console. Get, Send and Client call the
 * server's api path with Basic authentication, as another client of the same user would.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using TodoREST.Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    /// <summary>
    /// The app on the phone stand-in, with its own data folder, against a fresh server stand-in.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Ids that the tests compare server rows and list items against.
        /// </summary>
        public const string MktId = "11111111-0000-0000-0000-000000000001";
        public const string SpvId = "11111111-0000-0000-0000-000000000002";
        public const string MgrId = "11111111-0000-0000-0000-000000000003";
        public const string DirId = "11111111-0000-0000-0000-000000000004";
        public static readonly Guid P1 = Guid.Parse("22222222-0000-0000-0000-000000000001");

        readonly WebApplication server;
        readonly string dataDir;
        public string Url { get; }

        public Session()
        {
            // Each session gets its own temporary folder and exports it as XDG_DATA_HOME before
            // the app starts. The app's saved data then begins empty and survives restarts within
            // the same test.
            dataDir = Directory.CreateTempSubdirectory("todorest-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
            server = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            // StartAsync is started on the thread pool and waited on, so it does not capture the
            // calling thread's synchronization context.
            Task.Run(() => server.StartAsync()).Wait();
            Url = server.Urls.First() + "/";
            Phone.Install();
        }

        /// <summary>
        /// Starts the app afresh, as after a restart of the phone app.
        /// </summary>
        public void Start()
        {
            Phone.Start(new App());
        }

        /// <summary>
        /// Restarts the app and fills the login page, including the server address, so every login
        /// talks to this session's server. The outcome is not checked here.
        /// </summary>
        public void Login(string user, string password)
        {
            Start();
            Type("serverUrlEntry", Url);
            Type("usernameEntry", user);
            Type("passwordEntry", password);
            Tap("loginButton");
        }

        /// <summary>
        /// Logs in and opens the form list of the first project.
        /// </summary>
        public FormListPage OpenFormList(string user, string password)
        {
            Login(user, password);
            // Selecting P1's row opens its form list. If login failed there is no listView, and
            // Find throws.
            Select("listView", x => ((ProjectItem)x).ProjectId == P1);
            return Assert.IsType<FormListPage>(Shown);
        }

        public static Page Shown => Phone.CurrentPage;
        /// <summary>
        /// Null when no alert has been shown.
        /// </summary>
        public static string LastAlert => Phone.Alerts.LastOrDefault();

        public static T Find<T>(string name) where T : Element
        {
            // Throws instead of returning null, so a missing or misnamed element fails the test at
            // the lookup, naming both the element and the page.
            return Shown.FindByName<T>(name) ?? throw new ArgumentException($"{name} not on {Shown.GetType().Name}");
        }

        public static void Tap(string buttonName)
        {
            Tap(Find<Button>(buttonName));
        }

        public static void Tap(Button button)
        {
            // SendClicked goes through Phone.Run, so the click handlers finish before the test
            // goes on.
            Phone.Run(() => button.SendClicked());
        }

        /// <summary>
        /// The button of the current page with that text.
        /// </summary>
        public static Button ButtonWithText(string text)
        {
            // Walks all logical descendants and takes the first match. First throws
            // InvalidOperationException when no button has that text.
            return Descendants(Shown).OfType<Button>().First(x => x.Text == text);
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            // Each child is yielded before its own descendants, so the walk is pre-order over the
            // logical tree.
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element x in Descendants(child))
                    yield return x;
            }
        }

        public static void Activate(ToolbarItem item)
        {
            // Activates the item through IMenuItemController, as a tap on the toolbar would.
            Phone.Run(() => ((IMenuItemController)item).Activate());
        }

        public static void Type(string entryName, string text)
        {
            // Looks up any InputView, so an Entry or an Editor can be typed into.
            Phone.Run(() => Find<InputView>(entryName).Text = text);
        }

        public static void Choose(string pickerName, object item)
        {
            // A null item clears the picker, as the follow-up test does.
            Phone.Run(() => Find<Picker>(pickerName).SelectedItem = item);
        }

        public static System.Collections.Generic.List<object> Items(string name)
        {
            // A picker's items come from its ItemsSource. Any other name is looked up as a
            // ListView, so a wrong name throws from Find. The items are copied into a list so
            // tests can count and compare them.
            object source = Shown.FindByName<Element>(name) is Picker picker ? picker.ItemsSource : Find<ListView>(name).ItemsSource;
            return ((IEnumerable)source).Cast<object>().ToList();
        }

        public static void Select(string listName, Func<object, bool> match)
        {
            var list = Find<ListView>(listName);
            // The match runs over the list's own items, so the selected object is the one the page
            // bound. First throws when nothing matches.
            object item = ((IEnumerable)list.ItemsSource).Cast<object>().First(match);
            Phone.Run(() => list.SelectedItem = item);
        }

        /// <summary>
        /// Runs app code on the UI loop until it is done.
        /// </summary>
        public static void Do(Func<Task> action)
        {
            // The async lambda lets Phone.Run wait for the whole task, so repository calls finish
            // before the next step.
            Phone.Run(async () => await action());
        }

        /// <summary>
        /// A form of the logged-in user, saved on the phone and not yet uploaded.
        /// </summary>
        public static FormItem NewForm(string custName, string custTelp = null)
        {
            // IsSync 1 flags the form for the next upload. The marketing user fields come from
            // App.CurrentUser, so a user must be logged in.
            var form = new FormItem
            {
                FormId = Guid.NewGuid(), ProjectId = P1, MarketingUserId = App.CurrentUser.UserID, MarketingUserName = App.CurrentUser.UserName,
                Tanggal = DateTime.Today, CustName = custName, CustTelp = custTelp, IsSync = 1
            };
            Do(() => App.AppDataRepository.SaveFormAsync(form));
            return form;
        }

        /// <summary>
        /// A follow-up of the form on unit A-01 priced at the 1 Dec 2026 KPR price, uploaded with
        /// its form.
        /// </summary>
        public static FollowupItem NewFollowup(FormItem form, decimal bobotMinat = 0)
        {
            // IsRead true keeps this follow-up from counting as unread.
            var item = new FollowupItem
            {
                FollowupId = Guid.NewGuid(), FormId = form.FormId, CreatedDate = DateTime.Today, Priority = 1, IsSync = 1, IsRead = true,
                KodeUnit = "A-01", TypeUnit = "T36", TanggalHarga = new DateTime(2026, 12, 1), CaraBayar = "KPR", HargaJual = 450000000,
                BobotMinat = bobotMinat, CustomerName = form.CustName
            };
            // One sync right after saving uploads both the follow-up and its form, which NewForm
            // left flagged.
            Do(async () =>
            {
                await App.AppDataRepository.SaveFollowupAsync(item);
                await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer);
            });
            return item;
        }

        /// <summary>
        /// What the server holds, as another device of the user would get it.
        /// </summary>
        public JToken Get(string user, string password, string path)
        {
            using var client = Client(user, password);
            // Blocks on Result. The path goes after api/, so "forms" reads Url + "api/forms".
            return JToken.Parse(client.GetStringAsync(Url + "api/" + path).Result);
        }

        public void Send(HttpMethod method, string user, string password, string path, object row)
        {
            using var client = Client(user, password);
            var request = new HttpRequestMessage(method, Url + "api/" + path)
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(row), Encoding.UTF8, "application/json")
            };
            // A status other than success throws HttpRequestException, so a rejected row fails the
            // test at once.
            client.SendAsync(request).Result.EnsureSuccessStatusCode();
        }

        static HttpClient Client(string user, string password)
        {
            var client = new HttpClient();
            // Basic credentials are the UTF-8 bytes of user + ":" + password, base64-encoded.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return client;
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted. An IOException while deleting is
            // swallowed, so cleanup cannot fail a test that passed.
            Task.Run(() => server.StopAsync()).Wait();
            try
            {
                Directory.Delete(dataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
