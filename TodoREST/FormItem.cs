/*
 * Presents a customer form row to the screens: FromDB parses the Guid and date text of FormDB, and
 * ToDB writes them back as text. Only CustLuarKota raises a change notice, so a bound view sees
 * changes made in code to it at once and must rebind to see the others.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// A customer form as the screens show it; FormDB is its stored row.
    /// </summary>
    public class FormItem : BindableObject
    {
        public int ID { get; set; }
        public int IsSync { get; set; }
        public Guid FormId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid MarketingUserId { get; set; }
        public string MarketingUserName { get; set; }
        public DateTime Tanggal { get; set; }
        public string CustName { get; set; }
        public string CustAlamat { get; set; }
        public string CustRegion { get; set; }

        string custLuarKota;
        public string CustLuarKota
        {
            get => custLuarKota;
            set { custLuarKota = value; OnPropertyChanged(); }
        }

        public string CustTelp { get; set; }
        public string CustEmail { get; set; }
        public string Sumber { get; set; }
        public string Keterangan { get; set; }
        /// <summary>
        /// Not a FormDB column: FromDB leaves it 0 and ToDB drops it, so it has to be filled in
        /// after loading, and ReadImage stays empty until then.
        /// </summary>
        public int UnreadTaskCount { get; set; }

        /// <summary>
        /// IsSync 1 or more, meaning waiting for upload, shows the not-synced icon.
        /// </summary>
        public string IsSyncImage => IsSync >= 1 ? "notsync.png" : "";
        public string ReadImage => UnreadTaskCount > 0 ? "unread.png" : "";

        public static FormItem FromDB(FormDB x)
        {
            // Guid.Parse throws on a null or malformed key, and Tanggal must be exactly yyyy-MM-dd
            // or ParseExact throws, so a bad row makes FromDB throw instead of giving a partial
            // item.
            return new FormItem
            {
                ID = x.ID,
                IsSync = x.IsSync,
                FormId = Guid.Parse(x.FormId),
                ProjectId = Guid.Parse(x.ProjectId),
                MarketingUserId = Guid.Parse(x.MarketingUserId),
                MarketingUserName = x.MarketingUserName,
                Tanggal = DateTime.ParseExact(x.Tanggal, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                CustName = x.CustName,
                CustAlamat = x.CustAlamat,
                CustRegion = x.CustRegion,
                CustLuarKota = x.CustLuarKota,
                CustTelp = x.CustTelp,
                CustEmail = x.CustEmail,
                Sumber = x.Sumber,
                Keterangan = x.Keterangan
            };
        }

        public FormDB ToDB()
        {
            return new FormDB
            {
                ID = ID,
                IsSync = IsSync,
                FormId = FormId.ToString(),
                ProjectId = ProjectId.ToString(),
                MarketingUserId = MarketingUserId.ToString(),
                MarketingUserName = MarketingUserName,
                Tanggal = Tanggal.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                CustName = CustName,
                CustAlamat = CustAlamat,
                CustRegion = CustRegion,
                CustLuarKota = CustLuarKota,
                CustTelp = CustTelp,
                CustEmail = CustEmail,
                Sumber = Sumber,
                Keterangan = Keterangan
            };
        }
    }
}
