/*
 * Runs the login screen: the server URL field starts from the shared App.RestUrl, and on a button
 * press the page checks the URL and connectivity, stores the URL, logs in through App, then reads
 * the repository's error state to pick an alert, a message, or a sync followed by a switch to
 * MainPage.
 */
using System;
using Xamarin.Forms;

namespace TodoREST
{

	public partial class LoginPage : ContentPage
	{
		public LoginPage (string userName)
		{
			InitializeComponent ();
			BindingContext = new UserItem {UserName = userName};

			if (string.IsNullOrEmpty(App.RestUrl))
			{
			    App.RestUrl = "http://api.sample-host.example/";
			}

			serverUrlEntry.Text = App.RestUrl;
		}

		async void OnLoginButtonClicked (object sender, EventArgs e)
		{
			var serverUrl = serverUrlEntry.Text;
		    if (string.IsNullOrEmpty(serverUrl))
		    {
                await this.DisplayAlert("Server Url is empty", "", "OK");
		        return;
		    }

		    if (!CheckURLValid(serverUrl))
		    {
				await this.DisplayAlert("Invalid Server Url", serverUrl, "OK");
				return;
			}

		    if (!App.IsInternetConnected())
		    {
                await this.DisplayAlert("No Internet", "", "OK");
		        return;
            }

		    if (string.IsNullOrEmpty(App.RestUrl) || App.RestUrl != serverUrl)
		    {
		        App.RestUrl = serverUrl;
            }

			// Disabled only after the early checks pass, so those returns never leave it off.
			loginButton.IsEnabled = false;

			await App.LoginUser(usernameEntry.Text, passwordEntry.Text, true);

			// An error text containing "Unauthorized" becomes a credentials alert; any other error
			// is shown as is.
			if (App.AppDataRepository.HasError())
			{
				if (App.AppDataRepository.LastErrorMsg.Contains("Unauthorized"))
				{
					await this.DisplayAlert ("Login Error", "Invalid user name or password", "OK");
				}
				else
				{
					await this.DisplayAlert(App.ErrorTitle,  App.AppDataRepository.LastErrorMsg , "OK");
				}
			}
			else
			{
				if (App.IsUserLoggedIn)
				{
				    // The URL is saved under serverurl only when it differs from the stored value.
				    if (App.GetAppProperty("serverurl") != serverUrl)
				    {
				        App.RestUrl = serverUrl;
				        App.SetAppProperty("serverurl", serverUrl);
                    }

					messageLabel.Text = "Updating ...";
					await App.AppDataRepository.SyncDB(SyncDBMode.SyncFromServer);

					if (App.AppDataRepository.HasError())
					{
						await this.DisplayAlert("Cannot login, there is fatal error" , "", "OK");
						messageLabel.Text = App.AppDataRepository.LastErrorMsg;
					}
					else
					{
						Application.Current.MainPage = new MainPage ();
					}
				}
				else
				{
					// No error, yet no logged-in user: the password is cleared for a retry.
					messageLabel.Text = "Invalid user name or password";
					passwordEntry.Text = string.Empty;
				}
			}

            loginButton.IsEnabled = true;
		}

	    private bool CheckURLValid(string source)
	    {
	        Uri uriResult;
	        return Uri.TryCreate(source, UriKind.Absolute, out uriResult) 
	               && (uriResult.Scheme == Uri.UriSchemeHttps || uriResult.Scheme == Uri.UriSchemeHttp);
	    }
    }


}
