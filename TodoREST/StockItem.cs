/*
 * Holds stock units in three shapes. StockDB is the SQLite table row, with an auto-incremented
 * key. StockItem is the slim list entry built from a row by FromDB. StockCompleteItem extends the
 * row with a readable status text. The integer Status is the one value shared by all three, and it
 * drives both the list's bullet image and that text.
 */
using System;
using SQLite;
using Torrarix.DataModelDto;

namespace TodoREST
{
    /// <summary>
    /// ID is the only key. Nothing here marks projectid or kode as indexed or unique, so two rows
    /// may share a kode.
    /// </summary>
    public class StockDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string projectid { get; set; }
        public string kode { get; set; }
        public string type_unit { get; set; }
        public int Status { get; set; }
        public DateTime LastUpdate { get; set; }
        public decimal luas { get; set; }
        public decimal luas_tanah { get; set; }
        public string keterangan { get; set; }
        public decimal harga_trx { get; set; }
        public DateTime? tgl_pricelist { get; set; }
        public DateTime? tgl_reserve { get; set; }
        public DateTime? tgl_approve_rsv { get; set; }
        public DateTime? tgl_spr { get; set; }
        public DateTime? tgl_skp { get; set; }
        public string no_skp { get; set; }
    }

    /// <summary>
    /// A unit in the stock list.
    /// </summary>
    public class StockItem
    {
        public string kode { get; set; }
        public string type_unit { get; set; }
        public int Status { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Any Status not matched by the four named constants, including an unknown code, falls
        /// back to the red bullet.
        /// </summary>
        public string StatusImage
        {
            get
            {
                switch (Status)
                {
                    case DataConstants.Status.Stock.Available: return "bullet_green.png";
                    case DataConstants.Status.Stock.Reserved: return "bullet_yellow.png";
                    case DataConstants.Status.Stock.ReservedApproved: return "bullet_orange.png";
                    case DataConstants.Status.Stock.SPR: return "bullet_pink.png";
                    default: return "bullet_red.png";
                }
            }
        }

        /// <summary>
        /// Copies only the four list fields, so the row's ID and other columns are lost and a
        /// StockItem can't be written back as a row.
        /// </summary>
        public static StockItem FromDB(StockDB x)
        {
            return new StockItem { kode = x.kode, type_unit = x.type_unit, Status = x.Status, LastUpdate = x.LastUpdate };
        }
    }

    /// <summary>
    /// The whole record of a unit, as its detail page shows it.
    /// </summary>
    public class StockCompleteItem : StockDB
    {
        /// <summary>
        /// Computed from Status on every read, so it always matches the current Status.
        /// </summary>
        public string StatusText => Constants.GetStockStatusText(Status);
    }
}
