/*
 * Lists the locally stored projects and pushes a FormListPage for the one tapped.
 */
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// The user's projects; a tap opens the project's forms.
    /// </summary>
    public partial class ProjectListPage : ContentPage
    {
        public ProjectListPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloaded on every appearance, so coming back shows a fresh list; a failed read gives
            // null and leaves the list empty.
            listView.ItemsSource = await App.AppDataRepository.GetProjectsAsync();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var project = e.SelectedItem as ProjectItem;
            await Navigation.PushAsync(new FormListPage(project.ProjectId));
        }
    }
}
