/*
 * Row model for a SQLite table, mapped through sqlite-net attributes, with a local key, a sync
 * flag, form and project identifiers, marketing user, date and customer fields.
 */
using Newtonsoft.Json;
using SQLite;
namespace TodoREST
{
    public class FormDB
    {
        public FormDB() { }

        /// <summary>
        /// SQLite assigns ID on insert, so it stays separate from FormId.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int IsSync { get; set; }

        /// <summary>
        /// The index is not unique, so rows may repeat a FormId.
        /// </summary>
        [Indexed(Name = "PrimaryGuidKey", Order = 1, Unique = false)]
        public string FormId { get; set; }

        /// <summary>
        /// ProjectIndex is composite, ProjectId then Tanggal, so it serves lookups by project,
        /// optionally narrowed by Tanggal.
        /// </summary>
        [Indexed(Name = "ProjectIndex", Order = 1, Unique = false)]
        public string ProjectId { get; set; }

        public string MarketingUserId { get; set; }
        public string MarketingUserName { get; set; }

        [Indexed(Name = "ProjectIndex", Order = 2, Unique = false)]
        public string Tanggal { get; set; }
        public string CustName { get; set; }
        public string CustAlamat { get; set; }
        public string CustRegion { get; set; }
        public string CustLuarKota { get; set; }
        public string CustTelp { get; set; }
        public string CustEmail { get; set; }
        public string Sumber { get; set; }
        public string Keterangan { get; set; }
        
    }
}
