/*
 * Shows a project's stock items in a list that can be filtered by status, with a count for each
 * status. LoadData fetches every item for the project on each appearance and on each filter press.
 * It tallies each status and lists only the items whose status box is ticked. Choosing an item
 * fetches its full record and opens it on a detail page. Tapping the filter label or arrow shows
 * or hides the filter frame.
 */
using System;
using Torrarix.DataModelDto;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace TodoREST
{
	public partial class StockListPage : ContentPage
	{
		private string projectId;
		/// <summary>
		/// True while the filter frame is shown; starts false.
		/// </summary>
		private bool isFilterExpanded;

		public StockListPage (string ProjectId)
		{
			projectId = ProjectId;
			
			InitializeComponent ();
			
			labelFilter.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnLabelFilterClicked())});
			
			imageFilter.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnLabelFilterClicked())});
			
			isFilterExpanded = false;
			// Applies the starting collapsed state, so the frame is hidden and the right arrow
			// shows.
			ShowHideFilter();
		}
		
		protected override async void OnAppearing()
		{
		  base.OnAppearing();
		  // Runs on every appearance, so coming back from the detail page fetches the list again.
		  await LoadData();
		}
		
		async Task LoadData()
		{
			var list = new ObservableCollection<StockItem>();
			// Counts include every fetched item of a status, whether or not its box is ticked, so
			// the labels show full totals.
			int nAvailable = 0;
			int nReserved = 0;
			int nReservedApproved = 0;
			int nSpr = 0;
			int nUnavailable = 0;
			
			var stockItems = await App.AppDataRepository.GetStockListAsync(projectId);
			// An item whose status matches none of the five branches is neither listed nor
			// counted.
			foreach (var stock in stockItems)
			{
				if (stock.Status == DataConstants.Status.Stock.Available)
				{
					if (chkStatusAvailable.IsChecked)
						list.Add(stock);
					++nAvailable;
				}
				else if (stock.Status == DataConstants.Status.Stock.Reserved)
				{
					if (chkStatusReserved.IsChecked)
						list.Add(stock);
					++nReserved;
				}
				else if (stock.Status == DataConstants.Status.Stock.ReservedApproved)
				{
					if (chkStatusReservedApproved.IsChecked)
						list.Add(stock);
					++nReservedApproved;
				}
				else if (stock.Status == DataConstants.Status.Stock.SPR)
				{
					if (chkStatusSPR.IsChecked)
						list.Add(stock);
					++nSpr;
				}
				else if (stock.Status == DataConstants.Status.Stock.Unavailable)
				{
					if (chkStatusUnavailable.IsChecked)
						list.Add(stock);
					++nUnavailable;
				}
			}
			
			lblStatusAvailable.Text = $"{Constants.GetStockStatusText(DataConstants.Status.Stock.Available)} ({nAvailable})";
			lblStatusReserved.Text = $"{Constants.GetStockStatusText(DataConstants.Status.Stock.Reserved)} ({nReserved})";
			lblStatusReservedApproved.Text = $"{Constants.GetStockStatusText(DataConstants.Status.Stock.ReservedApproved)} ({nReservedApproved})";
			lblStatusSPR.Text = $"{Constants.GetStockStatusText(DataConstants.Status.Stock.SPR)} ({nSpr})";
			lblStatusUnavailable.Text = $"{Constants.GetStockStatusText(DataConstants.Status.Stock.Unavailable)} ({nUnavailable})";
			
			listView.ItemsSource = list;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
		  var stock = e.SelectedItem as StockItem;
		  if (stock == null)
			  return;
		  
		  // Loads the full record by project id and the item's kode instead of reusing the list
		  // row.
		  var stockComplete = await App.AppDataRepository.GetStockCompleteAsync(projectId, stock.kode);
		  
		  var stockCompleteItemPage = new StockCompleteItemPage();
		  stockCompleteItemPage.BindingContext = stockComplete;
		  
		  await Navigation.PushAsync(stockCompleteItemPage);
		}
		
		void OnLabelFilterClicked()
		{
			isFilterExpanded = !isFilterExpanded;
			ShowHideFilter();
		}
		
		void ShowHideFilter()
		{
			if (isFilterExpanded)
			{
				frameFilter.IsVisible = true;
				imageFilter.Source = ImageSource.FromFile("arrow_down.png");
			}
			else
			{
				frameFilter.IsVisible = false;
				imageFilter.Source = ImageSource.FromFile("arrow_right.png");
			}
		}

		async void ButtonSetFilter_Clicked(object sender, EventArgs e)
		{
			// Applying the filter fetches from the repository again rather than filtering the
			// current list.
			await LoadData();
		}
	}
}
