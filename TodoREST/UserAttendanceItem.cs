/*
 * Stores attendance check-ins and check-outs and shapes them for display and for a calendar.
 * UserAttendanceDB is the SQLite row: ids are kept as strings, and each kind of entry has its own
 * time column. UserAttendanceItem is the bindable view of one row, and FromDB and ToDB convert
 * between the two. UserAttendanceCalItem holds one calendar day's records and derives its colour
 * from whether there are any.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// A check-in keeps its time in JamAbsen1, a check-out in JamAbsen2.
    /// </summary>
    public class UserAttendanceDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int IsSync { get; set; }
        [Indexed]
        public string UserAttendanceId { get; set; }
        public string UserId { get; set; }
        public DateTime Tanggal { get; set; }
        /// <summary>
        /// Only ToDB fills these two, from Tanggal; FromDB ignores them, so they match Tanggal only
        /// for rows written through ToDB.
        /// </summary>
        public int TanggalYear { get; set; }
        public int TanggalBulan { get; set; }
        public TimeSpan? JamAbsen1 { get; set; }
        public TimeSpan? JamAbsen2 { get; set; }
        public string JamTempat { get; set; }
        public string Kegiatan { get; set; }
        public string Keterangan { get; set; }
        public decimal PosLat { get; set; }
        public decimal PosLong { get; set; }
        public string PosRemark { get; set; }
    }

    /// <summary>
    /// Only Kegiatan raises PropertyChanged, so changes to the other properties reach a binding
    /// only when the binding context is set again.
    /// </summary>
    public class UserAttendanceItem : BindableObject
    {
        public int ID { get; set; }
        public int IsSync { get; set; }
        public Guid UserAttendanceId { get; set; }
        public Guid UserId { get; set; }
        public DateTime Tanggal { get; set; }
        public TimeSpan JamAbsen { get; set; }
        public bool IsCheckedIn { get; set; }
        public string JamTempat { get; set; }
        public string Keterangan { get; set; }
        public decimal PosLat { get; set; }
        public decimal PosLong { get; set; }
        public string PosRemark { get; set; }

        string kegiatan;
        public string Kegiatan
        {
            get => kegiatan;
            set { kegiatan = value; OnPropertyChanged(); }
        }

        public string CheckText => IsCheckedIn ? "CHECK IN" : "CHECK OUT";

        /// <summary>
        /// Guid.Parse throws when either id string is null or not a GUID. A row with JamAbsen1 set
        /// is a check-in and shows that time. Otherwise it is a check-out showing JamAbsen2, or
        /// zero when both are null. A row with both times set keeps only the first: 08:00 and 17:00
        /// becomes a check-in at 08:00.
        /// </summary>
        public static UserAttendanceItem FromDB(UserAttendanceDB x)
        {
            return new UserAttendanceItem
            {
                ID = x.ID,
                IsSync = x.IsSync,
                UserAttendanceId = Guid.Parse(x.UserAttendanceId),
                UserId = Guid.Parse(x.UserId),
                Tanggal = x.Tanggal,
                IsCheckedIn = x.JamAbsen1.HasValue,
                JamAbsen = x.JamAbsen1 ?? x.JamAbsen2 ?? TimeSpan.Zero,
                JamTempat = x.JamTempat,
                Kegiatan = x.Kegiatan,
                Keterangan = x.Keterangan,
                PosLat = x.PosLat,
                PosLong = x.PosLong,
                PosRemark = x.PosRemark
            };
        }

        /// <summary>
        /// Splits JamAbsen by IsCheckedIn. A check-in at 08:00 gives JamAbsen1 = 08:00 and
        /// JamAbsen2 = null, and a check-out gives the reverse, so the kind survives a round trip
        /// through FromDB. Ids are written in Guid's default hyphenated form.
        /// </summary>
        public UserAttendanceDB ToDB()
        {
            return new UserAttendanceDB
            {
                ID = ID,
                IsSync = IsSync,
                UserAttendanceId = UserAttendanceId.ToString(),
                UserId = UserId.ToString(),
                Tanggal = Tanggal,
                TanggalYear = Tanggal.Year,
                TanggalBulan = Tanggal.Month,
                JamAbsen1 = IsCheckedIn ? JamAbsen : (TimeSpan?)null,
                JamAbsen2 = IsCheckedIn ? (TimeSpan?)null : JamAbsen,
                JamTempat = JamTempat,
                Kegiatan = Kegiatan,
                Keterangan = Keterangan,
                PosLat = PosLat,
                PosLong = PosLong,
                PosRemark = PosRemark
            };
        }
    }

    /// <summary>
    /// One day cell of the attendance calendar; days with records are marked.
    /// </summary>
    public class UserAttendanceCalItem : BindableObject
    {
        string labelDate;
        public string LabelDate
        {
            get => labelDate;
            set { labelDate = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Starts at Color.Default, so a day stays unmarked until a non-empty list is assigned.
        /// </summary>
        Color statusColor = Color.Default;
        public Color StatusColor
        {
            get => statusColor;
            set { statusColor = value; OnPropertyChanged(); }
        }

        List<UserAttendanceItem> userAttendances;
        public List<UserAttendanceItem> UserAttendances
        {
            get => userAttendances;
            set
            {
                // Only assigning the list updates the colour: a non-empty list gives LightGreen,
                // and null or empty gives Default. Adding to the list in place changes neither the
                // colour nor anything bound to it.
                userAttendances = value;
                StatusColor = value != null && value.Count > 0 ? Color.LightGreen : Color.Default;
            }
        }
    }
}
