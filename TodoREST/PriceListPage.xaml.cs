/*
 * Shows a price list for one project, date and payment method, which the constructor keeps and
 * which are passed to the repository each time the page appears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PriceListPage : ContentPage
	{
		string projectId;
		DateTime tanggal;
		string caraBayar;
		
		public PriceListPage(string ProjectId, DateTime Tanggal, string CaraBayar)
		{
			projectId = ProjectId;
			tanggal = Tanggal;
			caraBayar = CaraBayar;
			
			InitializeComponent ();
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();
			// This runs on every appearance, so coming back to the page fetches the list again.
			listView.ItemsSource = await App.AppDataRepository.GetPriceListAsync(projectId, tanggal, caraBayar);
		}
	}
}
