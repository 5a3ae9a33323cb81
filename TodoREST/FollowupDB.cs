/*
 * The SQLite row of a follow-up: Guids are kept as text, ID is the phone's own auto-numbered key,
 * and FollowupId is the key shared with the server.
 */
using System;
using SQLite;

namespace TodoREST
{
    public class FollowupDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Upload state: 0 is in step with the server, and nonzero waits for upload; the repository
        /// posts rows marked 1 and walks the children of rows marked 2.
        /// </summary>
        public int IsSync { get; set; }

        /// <summary>
        /// Not unique, so the table itself allows two rows with the same FollowupId.
        /// </summary>
        [Indexed(Name = "PrimaryGuidKey", Unique = false, Order = 1)]
        public string FollowupId { get; set; }

        /// <summary>
        /// Indexes the form's key so the follow-ups of one form can be found without scanning the
        /// whole table.
        /// </summary>
        [Indexed(Name = "FormIndex", Unique = false, Order = 1)]
        public string FormId { get; set; }

        /// <summary>
        /// 'yyyy-MM-dd' text, compared as text by the form list's date filter.
        /// </summary>
        public string CreatedDate { get; set; }
        public byte Priority { get; set; }
        public byte Status { get; set; }
        public bool IsRead { get; set; }
        public string KodeUnit { get; set; }
        public string TypeUnit { get; set; }
        public DateTime TanggalHarga { get; set; }
        public string CaraBayar { get; set; }
        public decimal HargaJual { get; set; }
        public decimal BiayaAdm { get; set; }
        public decimal BookingFee { get; set; }
        public decimal CicilanPerBulan { get; set; }
        public int JumlahCicilan { get; set; }
        public decimal NilaiKPR { get; set; }
        public decimal DownPaymentPct { get; set; }
        public decimal Discount { get; set; }
        public string Bonus { get; set; }
        public decimal BobotMinat { get; set; }
        public string CaraKontak { get; set; }
        public string ResponseCust { get; set; }
        public string Keterangan { get; set; }
        public string KunjunganCust { get; set; }
        public DateTime ReserveDate { get; set; }
        public short ReserveMaxDay { get; set; }
        public decimal ReserveAmount { get; set; }
    }
}
