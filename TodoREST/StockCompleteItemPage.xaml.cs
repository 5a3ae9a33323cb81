/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using TodoREST.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCompleteItemPage : ContentPage
    {
        public StockCompleteItemPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
