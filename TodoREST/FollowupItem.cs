/*
 * Presents a follow-up row to the screens. FromDB and ToDB convert to and from FollowupDB, and
 * Clone and IsEqual are built on that same conversion, so a field added to only one side silently
 * drops out of copies and comparisons. Status and the money amounts raise change notices so bound
 * views refresh; the other properties are plain and need the view to rebind. CustomerName is not
 * stored in the row and has to be filled in by whoever loads the item.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// A follow-up of a form as the screens show it; FollowupDB is its stored row.
    /// Status: 0 new, then the assignment action codes (1 assign, 2 cancel, 3 approve,
    /// 5 decline), 6 reserved.
    /// </summary>
    public class FollowupItem : BindableObject
    {
        public int ID { get; set; }
        public int IsSync { get; set; }
        public Guid FollowupId { get; set; }
        public Guid FormId { get; set; }
        public DateTime CreatedDate { get; set; }
        public byte Priority { get; set; }
        public bool IsRead { get; set; }
        public string CustomerName { get; set; }
        public string KodeUnit { get; set; }
        public string TypeUnit { get; set; }
        /// <summary>
        /// Stays at Constants.EmptyDate only for items made in code; FromDB overwrites it with the
        /// stored value.
        /// </summary>
        public DateTime TanggalHarga { get; set; } = Constants.EmptyDate;
        public string CaraBayar { get; set; }
        public int JumlahCicilan { get; set; }
        public decimal DownPaymentPct { get; set; }
        public decimal Discount { get; set; }
        public string Bonus { get; set; }
        public string CaraKontak { get; set; }
        public string ResponseCust { get; set; }
        public string Keterangan { get; set; }
        public string KunjunganCust { get; set; }
        public DateTime ReserveDate { get; set; } = Constants.EmptyDate;
        public short ReserveMaxDay { get; set; }
        public decimal ReserveAmount { get; set; }

        byte status;
        public byte Status
        {
            get => status;
            // Also notifies StatusText, which is computed from Status and has no setter to raise
            // its own notice.
            set { status = value; OnPropertyChanged(); OnPropertyChanged(nameof(StatusText)); }
        }

        decimal hargaJual, biayaAdm, bookingFee, cicilanPerBulan, nilaiKPR, bobotMinat;
        /// <summary>
        /// Each money setter notifies only its own property.
        /// </summary>
        public decimal HargaJual { get => hargaJual; set { hargaJual = value; OnPropertyChanged(); } }
        public decimal BiayaAdm { get => biayaAdm; set { biayaAdm = value; OnPropertyChanged(); } }
        public decimal BookingFee { get => bookingFee; set { bookingFee = value; OnPropertyChanged(); } }
        public decimal CicilanPerBulan { get => cicilanPerBulan; set { cicilanPerBulan = value; OnPropertyChanged(); } }
        public decimal NilaiKPR { get => nilaiKPR; set { nilaiKPR = value; OnPropertyChanged(); } }
        public decimal BobotMinat { get => bobotMinat; set { bobotMinat = value; OnPropertyChanged(); } }

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case 0: return "New";
                    case 1: return "Assigned";
                    case 2: return "Cancelled";
                    case 3: return "Approved";
                    case 5: return "Declined";
                    case 6: return "Reserved";
                    // Codes without a name show as their number, for example status 4 as "4".
                    default: return Status.ToString();
                }
            }
        }

        /// <summary>
        /// Any IsSync of 1 or more, meaning waiting for upload, shows the not-synced icon; 0 shows
        /// none.
        /// </summary>
        public string IsSyncImage => IsSync >= 1 ? "notsync.png" : "";
        public string ReadImage => IsRead ? "" : "unread.png";

        /// <summary>
        /// A new follow-up with this one's unit, price and customer data; status, reservation
        /// and sync state start afresh.
        /// </summary>
        public FollowupItem Clone()
        {
            // Round-trips through FollowupDB to copy every stored field; the lines after it reset
            // the identity and state of the copy.
            var copy = FromDB(ToDB());
            // Drops the original's local key so the copy is not saved over it; the new Guid makes
            // it a separate follow-up on the server too.
            copy.ID = 0;
            copy.FollowupId = Guid.NewGuid();
            copy.CreatedDate = DateTime.Today;
            copy.Status = 0;
            copy.IsRead = true;
            copy.ReserveDate = Constants.EmptyDate;
            copy.ReserveMaxDay = 0;
            copy.ReserveAmount = 0;
            // CustomerName is not a FollowupDB column, so the round trip lost it and it is copied
            // by hand.
            copy.CustomerName = CustomerName;
            return copy;
        }

        /// <summary>
        /// True when other holds the same stored data; the local key, sync and read flags don't
        /// count.
        /// </summary>
        public bool IsEqual(FollowupItem other)
        {
            if (other == null)
                return false;

            // Both sides go through ToDB, so values are compared as stored: CreatedDate only by
            // its date text and CustomerName not at all.
            FollowupDB a = ToDB(), b = other.ToDB();
            // Reflects over every FollowupDB property but the three named ones and compares the
            // boxed values with Equals. For example, two items that differ only in IsRead or in
            // the time of CreatedDate are equal, while a different Discount makes them unequal. A
            // column added to FollowupDB joins the comparison with no change here.
            return typeof(FollowupDB).GetProperties()
                .Where(p => p.Name != nameof(ID) && p.Name != nameof(IsSync) && p.Name != nameof(IsRead))
                .All(p => Equals(p.GetValue(a), p.GetValue(b)));
        }

        public static FollowupItem FromDB(FollowupDB x)
        {
            // CreatedDate must be exactly yyyy-MM-dd or ParseExact throws, and a null or malformed
            // FollowupId or FormId makes Guid.Parse throw; CustomerName is left null.
            return new FollowupItem
            {
                ID = x.ID,
                IsSync = x.IsSync,
                FollowupId = Guid.Parse(x.FollowupId),
                FormId = Guid.Parse(x.FormId),
                CreatedDate = DateTime.ParseExact(x.CreatedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                Priority = x.Priority,
                Status = x.Status,
                IsRead = x.IsRead,
                KodeUnit = x.KodeUnit,
                TypeUnit = x.TypeUnit,
                TanggalHarga = x.TanggalHarga,
                CaraBayar = x.CaraBayar,
                HargaJual = x.HargaJual,
                BiayaAdm = x.BiayaAdm,
                BookingFee = x.BookingFee,
                CicilanPerBulan = x.CicilanPerBulan,
                JumlahCicilan = x.JumlahCicilan,
                NilaiKPR = x.NilaiKPR,
                DownPaymentPct = x.DownPaymentPct,
                Discount = x.Discount,
                Bonus = x.Bonus,
                BobotMinat = x.BobotMinat,
                CaraKontak = x.CaraKontak,
                ResponseCust = x.ResponseCust,
                Keterangan = x.Keterangan,
                KunjunganCust = x.KunjunganCust,
                ReserveDate = x.ReserveDate,
                ReserveMaxDay = x.ReserveMaxDay,
                ReserveAmount = x.ReserveAmount
            };
        }

        public FollowupDB ToDB()
        {
            // CreatedDate loses its time of day here, so a stored item reads back at midnight of
            // its date.
            return new FollowupDB
            {
                ID = ID,
                IsSync = IsSync,
                FollowupId = FollowupId.ToString(),
                FormId = FormId.ToString(),
                CreatedDate = CreatedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Priority = Priority,
                Status = Status,
                IsRead = IsRead,
                KodeUnit = KodeUnit,
                TypeUnit = TypeUnit,
                TanggalHarga = TanggalHarga,
                CaraBayar = CaraBayar,
                HargaJual = HargaJual,
                BiayaAdm = BiayaAdm,
                BookingFee = BookingFee,
                CicilanPerBulan = CicilanPerBulan,
                JumlahCicilan = JumlahCicilan,
                NilaiKPR = NilaiKPR,
                DownPaymentPct = DownPaymentPct,
                Discount = Discount,
                Bonus = Bonus,
                BobotMinat = BobotMinat,
                CaraKontak = CaraKontak,
                ResponseCust = ResponseCust,
                Keterangan = Keterangan,
                KunjunganCust = KunjunganCust,
                ReserveDate = ReserveDate,
                ReserveMaxDay = ReserveMaxDay,
                ReserveAmount = ReserveAmount
            };
        }
    }
}
