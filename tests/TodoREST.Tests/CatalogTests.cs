/*
 * Checks the catalog pages reached from the form list's toolbar: the price list search, the stock
 * list and the stock image link. Each test logs in through Session.OpenFormList as "mkt" and works
 * with what the server returns for project P1. The price test goes from the search page to the
 * results, back again and searches a second time, so the search page must keep its chosen date
 * between searches. The stock image test captures Console output to find the "[browser]" line that
 * opening the link must write.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class CatalogTests
    {
        [Fact]
        public void PriceListNeedsADateThenListsThePricesOfItsPayments()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            // Toolbar items are reached by index. As these tests use them, 0 opens the stock list,
            // 1 the stock image and 2 the price list search.
            Activate(Shown.ToolbarItems[2]);
            Assert.IsType<PriceListSearchPage>(Shown);
            // Search with no date picked raises an alert instead of navigating.
            Assert.Equal(new[] { "01-Dec-2026", "01-Nov-2026" }, Items("pickerTanggal"));
            Tap(ButtonWithText("Search"));
            Assert.Equal("Invalid Date|", LastAlert);

            Choose("pickerTanggal", "01-Dec-2026");
            // Picking a date fills the payment picker, with "(All)" ahead of the payment names.
            Assert.Equal(new[] { "(All)", "CASH", "KPR" }, Items("pickerCaraBayar"));
            Choose("pickerCaraBayar", "(All)");
            Tap(ButtonWithText("Search"));
            Assert.IsType<PriceListPage>(Shown);
            // "(All)" returns every price of that date: four rows, among them the T36 KPR price
            // that NewFollowup also uses.
            var all = Items("listView").Cast<PriceListItem>().ToList();
            Assert.Equal(4, all.Count);
            Assert.Contains(all, x => x.type_unit == "T36" && x.cara_bayar == "KPR" && x.harga == 450000000);

            // Back on the search page the chosen date is kept, so only the payment picker changes,
            // and the second search must return just the two CASH rows.
            Phone.Run(() => Shown.Navigation.PopAsync());
            Choose("pickerCaraBayar", "CASH");
            Tap(ButtonWithText("Search"));
            Assert.Equal(new[] { "CASH", "CASH" }, Items("listView").Cast<PriceListItem>().Select(x => x.cara_bayar));
        }

        [Fact]
        public void StockListCountsFiltersByStatusAndOpensAUnit()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            Activate(Shown.ToolbarItems[0]);
            Assert.IsType<StockListPage>(Shown);
            // Each label counts its status over the whole stock: 3 + 1 + 1 + 1 + 1 = 7, the number
            // of rows listed.
            Assert.Equal("Available (3)", Find<Label>("lblStatusAvailable").Text);
            Assert.Equal("Reserved (1)", Find<Label>("lblStatusReserved").Text);
            Assert.Equal("Reserved (Approved) (1)", Find<Label>("lblStatusReservedApproved").Text);
            Assert.Equal("SPR (1)", Find<Label>("lblStatusSPR").Text);
            Assert.Equal("Unavailable (1)", Find<Label>("lblStatusUnavailable").Text);
            Assert.Equal(7, Items("listView").Count);

            // Unchecking Available and applying the filter hides the three available units,
            // leaving four. The labels keep counting the whole stock.
            Phone.Run(() => Find<CheckBox>("chkStatusAvailable").IsChecked = false);
            Tap("buttonSetFilter");
            Assert.Equal(new[] { "B-01", "B-02", "C-01", "C-02" }, Items("listView").Cast<StockItem>().Select(x => x.kode).OrderBy(x => x));
            Assert.Equal("Available (3)", Find<Label>("lblStatusAvailable").Text);

            // Tapping a row opens the unit's full record, bound to the page as a
            // StockCompleteItem.
            Select("listView", x => ((StockItem)x).kode == "B-01");
            Assert.IsType<StockCompleteItemPage>(Shown);
            var unit = Assert.IsType<StockCompleteItem>(Shown.BindingContext);
            Assert.Equal("T45", unit.type_unit);
            Assert.Equal("Reserved", unit.StatusText);
        }

        [Fact]
        public void StockImageOpensTheProjectsPageInThePhonesBrowser()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            // Console.Out is swapped only around the tap and restored in finally, so a failing tap
            // cannot leave later tests writing into this StringWriter.
            TextWriter console = Console.Out;
            var written = new StringWriter();
            Console.SetOut(written);
            try
            {
                Activate(Shown.ToolbarItems[1]);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The link must be built from App.RestUrl and carry P1 as the project id.
            Assert.Contains($"[browser] {App.RestUrl}/Home/StockImage?projectid={P1}", written.ToString());
            // The form list must still respond after the link has been opened.
            Activate(Shown.ToolbarItems[0]);
            Assert.IsType<StockListPage>(Shown);
        }
    }
}
