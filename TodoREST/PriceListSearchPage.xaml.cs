/*
 * Lets the user pick a price-list date and a payment option for a project, then opens a
 * PriceListPage filtered by them. The constructor starts loading the project's distinct dates into
 * the date picker. Picking a date clears the payment picker and reloads its options for that date.
 * Search stops with an alert unless a date parses, and maps "(All)" to an empty filter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceListSearchPage : ContentPage
    {
        string projectId ;
        
        public PriceListSearchPage(string ProjectId)
        {
            InitializeComponent();

            projectId = ProjectId;
            // Init is async void, so the constructor returns before the dates arrive.
            Init();
        }

        async void Init()
        {
            pickerTanggal.ItemsSource = await App.AppDataRepository.GetPriceListUniqueDatesAsync(projectId, "");
        }

        async void ButtonSearch_Clicked(object sender, EventArgs e)
        {
            DateTime date = Constants.EmptyDate;
            if (pickerTanggal.SelectedItem != null)
            {
                if (!DateTime.TryParse(pickerTanggal.SelectedItem.ToString(), out date))
                {
                    date = Constants.EmptyDate;
                }
            }

            // An empty selection and an unparseable one both end here, because a failed TryParse
            // resets the date to Constants.EmptyDate.
            if (date == Constants.EmptyDate)
            {
                await this.DisplayAlert("Invalid Date", "", "OK");
                return;
            }

            string caraBayar = "";
            if (pickerCaraBayar.SelectedItem != null)
            {
                caraBayar = pickerCaraBayar.SelectedItem.ToString();
            }

            // "(All)" means no payment filter, so it is sent as an empty string.
            if (caraBayar == "(All)")
            {
                caraBayar = "";
            }

            PriceListPage priceListPage = new PriceListPage(projectId, date, caraBayar);
            await Navigation.PushAsync(priceListPage);
        }

        void ButtonBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void PickerTanggal_SelectedIndexChanged(object sender, EventArgs e)
        {
            DateTime date = Constants.EmptyDate;
            // Clearing first drops any option chosen for the previous date. If the new date fails
            // to parse, the old option list stays with nothing selected.
            pickerCaraBayar.SelectedIndex = -1;

            if (pickerTanggal.SelectedItem != null)
            {
                if (DateTime.TryParse(pickerTanggal.SelectedItem.ToString(), out date))
                {
                    pickerCaraBayar.ItemsSource = await App.AppDataRepository.GetPriceListUniqueCaraBayarAsync(projectId, date, "(All)");
                }
            }
        }
    }
}
