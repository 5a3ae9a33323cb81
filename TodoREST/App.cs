/*
 * Keeps app-wide state in static members: the server URL, the current user, the local repository
 * and the login flag. The constructor reads saved properties, rebuilds the user from JSON, opens
 * the local database and shows the login page with the saved user name. LoginUser hands
 * credentials to the repository before asking it to log in, then sets IsUserLoggedIn and
 * CurrentUser. LogoutUser undoes both and clears local data. Saved values go through
 * GetAppProperty and SetAppProperty, which read and persist the application property store.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using TodoREST.Services;
using TodoREST.Views;

namespace TodoREST
{
    public partial class App : Application
    {
        public static bool IsUserLoggedIn;
        public static string RestUrl { get; set; }
        public static string ErrorTitle = "Error";
        public static UserItem CurrentUser { get; set; }
        public static AppDataRepository AppDataRepository { get; private set; }
        /// <summary>
        /// Default number of reserve days, from the settings sync.
        /// </summary>
        public static int PSReserveMaxDay { get; set; }
		public static TodoItemManager TodoManager { get; private set; }
		public static ITextToSpeech Speech { get; set; }
		public static string contentstring = "";


		public App()
		{
			InitializeComponent();
			// GetAppProperty gives an empty string for a missing key, so RestUrl is never null
			// here.
			RestUrl = GetAppProperty("serverurl");
			string savedUser = GetAppProperty("user");
			if (!string.IsNullOrEmpty(savedUser))
			{
				// The JSON comes from SaveUser. An empty property, as LogoutUser leaves it, skips
				// this and leaves CurrentUser null.
				CurrentUser = JsonConvert.DeserializeObject<UserItem>(savedUser);
			}
			AppDataRepository = new AppDataRepository(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TodoREST.db3"));

			if (Current.Properties.ContainsKey("Token"))
			{
				// On a first start CurrentUser is null, so the null-conditional passes a null user
				// name to the page.
				MainPage = new NavigationPage(new LoginPage(CurrentUser?.UserName));
			}
			else
			{
				MainPage = new NavigationPage(new LoginPage(CurrentUser?.UserName));
			}
				
		}

		public static bool IsInternetConnected()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}

		/// <summary>
		/// Asks the server for the user with these credentials; IsUserLoggedIn and CurrentUser
		/// tell the result, and saveUser keeps the user for the next start.
		/// </summary>
		public static async Task LoginUser(string userName, string password, bool saveUser)
		{
			// LoginUserAsync takes no arguments, so the credentials must reach the repository
			// first.
			AppDataRepository.AddCredential(userName, password);
			UserItem user = await AppDataRepository.LoginUserAsync();
			IsUserLoggedIn = user != null;
			if (user != null)
			{
				// The entered password is copied onto the returned user, so SaveUser serializes it
				// along with the rest of the user.
				user.Password = password;
				CurrentUser = user;
				if (saveUser)
				{
					SaveUser(user);
				}
			}
		}

		/// <summary>
		/// Forgets the user and clears the local data, including what was not yet synced.
		/// </summary>
		public static void LogoutUser()
		{
			IsUserLoggedIn = false;
			CurrentUser = null;
			// An empty value makes the next start skip restoring a user.
			SetAppProperty("user", "");
			AppDataRepository.ClearLocalData();
		}

		public static void SaveUser(UserItem user)
		{
			SetAppProperty("user", JsonConvert.SerializeObject(user));
		}

		public static string GetCurrentUserId()
		{
			// Gives an empty string, not null, when nobody is logged in.
			return CurrentUser != null ? CurrentUser.UserID.ToString() : string.Empty;
		}

		public static string GetAppProperty(string key)
		{
			// A missing key and a stored null both give an empty string.
			return Current.Properties.TryGetValue(key, out object value) && value != null ? value.ToString() : string.Empty;
		}

		public static void SetAppProperty(string key, string value)
		{
			Current.Properties[key] = value;
			// Writes the property store to storage so the value survives a restart.
			Current.SavePropertiesAsync();
		}

		public static void CreateToDoManager()
		{
			// Each call replaces the manager with a new one over a new RestService.
			TodoManager = new TodoItemManager(new RestService());
		}

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
