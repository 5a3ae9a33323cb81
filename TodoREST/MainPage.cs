/*
 * Builds the app's root as three tabs, each wrapping its page in its own NavigationPage so that
 * pages pushed inside one tab stay in that tab. While the page is on screen, it shows an alert for
 * each string posted under a fixed messaging key. Subscribing on appearing and unsubscribing on
 * disappearing must stay paired.
 */
using Xamarin.Forms;

namespace TodoREST {
    public partial class MainPage : global::Xamarin.Forms.TabbedPage {
        
        public MainPage() {
            this.InitializeComponent();

            // Create Navigation Stack for Each Tab Item
            var projectListNavStack = new NavigationPage(new ProjectListPage())
            {
                Icon = "schedule.png",
                Title = "Form"
            };

            var userAttendanceNavStack = new NavigationPage(new UserAttendanceCalPage())
            {
                Icon = "today.png",
                Title = "Absensi"
            };

            var settingsPageNavStack = new NavigationPage(new SettingsPage())
            {
                Icon = "settings.png",
                Title = "Settings"
            };

            // The order of these Add calls sets the order of the tabs.
            this.Children.Add(projectListNavStack);
            this.Children.Add(userAttendanceNavStack);
            this.Children.Add(settingsPageNavStack);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribe for any incoming messages
            MessagingCenter.Subscribe<object,string>(this, "NotificationMessagingCenterKey", OnMessageReceived);
        }

        void OnMessageReceived(object sender, string msg)
        {
            // A message can be sent from a background thread, so the alert is marshalled onto the
            // UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The returned task is not awaited, so the handler returns before the user
                // dismisses the alert.
                DisplayAlert("Message Received", msg, "OK");
            });
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clean up subscriber
            MessagingCenter.Unsubscribe<object, string>(this, "NotificationMessagingCenterKey");
        }
    }
}
