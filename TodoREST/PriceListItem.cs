/*
 * Holds price list data: PriceListDB is the SQLite row with lower-case column names, and
 * PriceListItem keeps only type_unit, cara_bayar and harga for showing in lists.
 */
using SQLite;

namespace TodoREST
{
    public class PriceListDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string projectid { get; set; }
        /// <summary>
        /// 'yyyy-MM-dd' text, compared as text.
        /// </summary>
        public string tanggal { get; set; }
        public string cara_bayar { get; set; }
        public string type_unit { get; set; }
        public decimal harga { get; set; }
        public decimal biaya_adm { get; set; }
        public decimal bookingfee { get; set; }
        public decimal cicilan_bln { get; set; }
        public decimal jml_kpr { get; set; }
    }

    public class PriceListItem
    {
        public string type_unit { get; set; }
        public string cara_bayar { get; set; }
        public decimal harga { get; set; }

        public static PriceListItem FromDB(PriceListDB x)
        {
            // Copies the three columns; the row's date, project and other amounts are left behind.
            return new PriceListItem { type_unit = x.type_unit, cara_bayar = x.cara_bayar, harga = x.harga };
        }
    }
}
