using System.Net.Http;

using Xamarin.Forms;
using TodoREST.Views;

namespace TodoREST
{
    public class App : Application
    {
        public static bool IsUserLoggedIn;
		public static TodoItemManager TodoManager { get; private set; }
		public static ITextToSpeech Speech { get; set; }
		public static string contentstring = "";


		/// <summary>
		/// Both branches of the stored "Token" check open the login page, so startup always begins
		/// at login.
		/// </summary>
		public App()
		{
			if (Current.Properties.ContainsKey("Token"))
			{
				MainPage = new NavigationPage(new LoginPage());
			}
			else
			{
				MainPage = new NavigationPage(new LoginPage());
			}
				
		}

		public static void CreateToDoManager()
		{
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
