using System;
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// The case's entries; add and a tap open TodoItemPage.
    /// </summary>
    public partial class TodoListPage : ContentPage
    {
        public TodoListPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            listView.ItemsSource = await App.TodoManager.GetTasksAsync();
        }

        async void OnAddItemClicked(object sender, EventArgs e)
        {
            var item = new TodoItem { begin = DateTime.Now, end = DateTime.Now };
            await Navigation.PushAsync(new TodoItemPage(true) { BindingContext = item });
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // ItemSelected can carry a null item, for example when a selection is cleared, and
            // that case opens nothing.
            if (e.SelectedItem == null)
            {
                return;
            }
            await Navigation.PushAsync(new TodoItemPage { BindingContext = e.SelectedItem as TodoItem });
        }
    }
}
