/*
 * Changes the signed-in user's password: after a connectivity check it asks the repository for the
 * change and, on success, stores the new password both in the saved user and in the repository's
 * credentials, then closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
            
        }

        async void OnChangeButtonClicked(object sender, EventArgs e)
        {
            if (!App.IsInternetConnected())
            {
                await DisplayAlert("No Internet", "", "OK");
                return;
            }

            // Disabled to block repeat taps while the request runs; it is re-enabled at the end on
            // every path past the connectivity check.
            changeButton.IsEnabled = false;

            bool status = await App.AppDataRepository.ChangePasswordAsync(App.CurrentUser.UserName, passwordEntry.Text);
            // The repository's error is checked before the status, so a failure caused by an error
            // shows the repository's own message instead of the generic failure text.
            if(App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
            else
            {
                if (status == false)
                {
                    await DisplayAlert("", "Tidak dapat mengubah password", "OK");
                }
                else
                {
                    // All three updates are needed so the saved user and the repository
                    // credentials both hold the new password.
                    App.CurrentUser.Password = passwordEntry.Text;
                    App.SaveUser(App.CurrentUser);
                    App.AppDataRepository.AddCredential(App.CurrentUser.UserName, App.CurrentUser.Password);
                    await DisplayAlert("", "Password berhasil diubah", "OK");
                    await Navigation.PopAsync();
                }
            }
            

           
            changeButton.IsEnabled = true;
        }
    }
}
