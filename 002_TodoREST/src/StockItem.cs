using System;
using SQLite;
using Torrarix.DataModelDto;

namespace TodoREST
{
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

        public static StockItem FromDB(StockDB x)
        {
            return new StockItem { kode = x.kode, type_unit = x.type_unit, Status = x.Status, LastUpdate = x.LastUpdate };
        }
    }

    /// <summary>
    /// The whole record of a unit, as its detail page shows it.
    /// </summary>
    public class StockCompleteItem
    {
        public string kode { get; set; }
        public string type_unit { get; set; }
        public decimal luas { get; set; }
        public decimal luas_tanah { get; set; }
        public int Status { get; set; }
        public string StatusText => Constants.GetStockStatusText(Status);
        public string keterangan { get; set; }
        public decimal harga_trx { get; set; }
        public DateTime? tgl_pricelist { get; set; }
        public DateTime? tgl_reserve { get; set; }
        public DateTime? tgl_approve_rsv { get; set; }
        public DateTime? tgl_spr { get; set; }
        public DateTime? tgl_skp { get; set; }
        public string no_skp { get; set; }

        public static StockCompleteItem FromDB(StockDB x)
        {
            return new StockCompleteItem
            {
                kode = x.kode,
                type_unit = x.type_unit,
                luas = x.luas,
                luas_tanah = x.luas_tanah,
                Status = x.Status,
                keterangan = x.keterangan,
                harga_trx = x.harga_trx,
                tgl_pricelist = x.tgl_pricelist,
                tgl_reserve = x.tgl_reserve,
                tgl_approve_rsv = x.tgl_approve_rsv,
                tgl_spr = x.tgl_spr,
                tgl_skp = x.tgl_skp,
                no_skp = x.no_skp
            };
        }
    }
}
