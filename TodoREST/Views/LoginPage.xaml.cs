using System;
using System.Text;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using TodoREST.Models;

namespace TodoREST.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set true by getToken once a token is read; nothing on this page sets it back to false.
        /// </summary>
        Boolean isValid;
        HttpClient client;
        public LoginPage()
        {
            InitializeComponent();
            // A case id stored by an earlier attempt prefills the user name; in that branch the
            // password field is left as it is.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Case")) 
            {
                usernameEntry.Text = Xamarin.Forms.Application.Current.Properties["Case"].ToString(); 
            }
            else
            {
                usernameEntry.Text = "";
                passwordEntry.Text = "";
            }
        }

        /// <summary>
        /// Reads only the middle, payload segment of the token. The segment is base64url, so '-'
        /// and '_' are turned back into '+' and '/', and it is padded to a length that is a
        /// multiple of 4. For example, length 10 gets (4 - 2) % 4 = 2 '=' characters, and length
        /// 12 gets none. A token that can't be read throws to the awaiting caller.
        /// </summary>
        public async Task ReadToken(string encodedString)
        {
            string[] parts = encodedString.Split('.');
            parts[1] = parts[1].Replace('-', '+').Replace('_', '/');
            parts[1] += new String('=', (4 - parts[1].Length % 4) % 4);
            Byte[] payload = Convert.FromBase64String(parts[1]);
            var payloadJson = System.Text.Encoding.UTF8.GetString(payload, 0, payload.Length);
            var tokenPayload = JsonConvert.DeserializeObject<Payload>(payloadJson);
            // Only the case's project id is kept, stored as an int, and the REST calls later read
            // it back with ToString and int.Parse. A payload without a case or a project throws
            // here.
            Xamarin.Forms.Application.Current.Properties["Project"] = tokenPayload.@case.project.id;
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Returns seconds since 1970-01-01 UTC after converting the value to UTC, where an
        /// Unspecified kind counts as local; for example, 1970-01-01 00:01:00 UTC gives 60.
        /// </summary>
        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.Utc) -
                   new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
        }
        async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                active.IsRunning = true;
                messageLabel.Text = String.Empty;

                // Convert.ToInt32 throws on non-numeric text. The catch below then clears both
                // fields.
                User user = new User(Convert.ToInt32(usernameEntry.Text), passwordEntry.Text);
                // Saved before the token request, so even a failed login leaves this case id to
                // prefill the next attempt.
                Xamarin.Forms.Application.Current.Properties["Case"] = user.caseId;
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();

                String userJson = JsonConvert.SerializeObject(user);
                // getToken catches its own errors, so a failure shows up here only as isValid not
                // being set.
                await getToken(userJson);

                // Runs on both outcomes, before isValid is checked.
                App.CreateToDoManager();
               
                if (isValid)
                {
                    // The four lookups run one after another; their returned lists are not kept
                    // here, only the JSON each one saves into application properties.
                    await App.TodoManager.GetPlaceTasksAsync();
                    await App.TodoManager.GetCommunicationPartnerTasksAsync();
                    await App.TodoManager.GetPlacePartnerTasksAsync();
                    await App.TodoManager.GetMediaTypeTasksAsync();
                    
                    App.IsUserLoggedIn = true;
                    // Inserting the list page below this one and then popping leaves the list page
                    // in its place, with no login page to go back to.
                    Navigation.InsertPageBefore(new TodoListPage(), this);
                    await Navigation.PopAsync();
                    active.IsRunning = false;
                }
                else
                {
                    messageLabel.Text = "Login failed";
                    passwordEntry.Text = string.Empty;
                    active.IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                // Also reached when a lookup or the navigation throws; unlike the else branch, it
                // clears the user name too.
                messageLabel.Text = "Login failed";
                usernameEntry.Text = string.Empty;
                passwordEntry.Text = string.Empty;
                active.IsRunning = false;
            }
        }
        //  Get the JWT token for the user that is trying to logIn.
        public async Task getToken(String userJson)
        {
            try
            {
                // Creates a new client on each call, without the bearer header the REST service
                // uses.
                client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                var uri = new Uri(Constants.TokenUrl);
                var content = new StringContent(userJson, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseStream = await response.Content.ReadAsStreamAsync();
                    StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
                    // The whole response body is taken as the token text, without parsing.
                    string token = reader.ReadToEnd();
                    // Saved before decoding, so a token that fails ReadToken still stays stored.
                    Xamarin.Forms.Application.Current.Properties["Token"] = token;
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Token"))
                    {
                        // Valid only once the token has been read, so one that can't be read
                        // fails the login.
                        await ReadToken(token);
                        isValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Decodes standard base64 only, with no '-'/'_' mapping or padding, and returns the bytes
        /// as UTF-8 text; bad input throws FormatException.
        /// </summary>
        public static string Base64ForUrlDecode(string str)
           {
             byte[] decbuff = Convert.FromBase64String(str);
             return System.Text.Encoding.UTF8.GetString(decbuff, 0, decbuff.Length);
           }
    }

}
