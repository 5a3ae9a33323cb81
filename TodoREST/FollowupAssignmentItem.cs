/*
 * Carries one follow-up assignment record between the screens and its SQLite row. FromDB parses
 * the row's text columns into Guids, a DateTime and a list of copied users, and ToDB writes them
 * back as text. The copied users travel as one JSON array in a single column, so a field added to
 * FollowupAssignmentCCItem changes that stored text. ToUserName and FromUserName are never read
 * from or written to the row, so after FromDB they are null until something sets them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace TodoREST
{
    /// <summary>
    /// An assignment, cancellation, approval or decline of a follow-up (ActionType 1, 2, 3, 5);
    /// FollowupAssignmentDB is its stored row, with the copies kept as JSON in CCUsers.
    /// </summary>
    public class FollowupAssignmentItem
    {
        /// <summary>
        /// Seven fractional digits in the invariant culture, so ToDB then FromDB gives back the
        /// same date and time to the tick; FromDB throws FormatException for text in any other
        /// layout.
        /// </summary>
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        public int ID { get; set; }
        public int IsSync { get; set; }
        public Guid FollowupAssignmentId { get; set; }
        public Guid FollowupId { get; set; }
        public DateTime AssignmentDate { get; set; }
        public Guid ToUserId { get; set; }
        public string ToUserName { get; set; }
        public Guid FromUserId { get; set; }
        public string FromUserName { get; set; }
        public byte ActionType { get; set; }
        public string Message { get; set; }
        public byte Priority { get; set; }
        public Guid LastFollowupAssignmentId { get; set; }
        public List<FollowupAssignmentCCItem> CCUsers { get; set; } = new List<FollowupAssignmentCCItem>();

        public bool IsHighPriority
        {
            // Any nonzero Priority reads as high, but setting stores only 1 or 0: Priority 2 reads
            // true, and setting true then writes 1.
            get => Priority > 0;
            set => Priority = (byte)(value ? 1 : 0);
        }

        public static FollowupAssignmentItem FromDB(FollowupAssignmentDB x)
        {
            // A null or empty LastFollowupAssignmentId gives Guid.Empty, and a null or empty
            // CCUsers gives an empty list; any other malformed text makes Guid.Parse, ParseExact
            // or the JSON reader throw.
            return new FollowupAssignmentItem
            {
                ID = x.ID,
                IsSync = x.IsSync,
                FollowupAssignmentId = Guid.Parse(x.FollowupAssignmentId),
                FollowupId = Guid.Parse(x.FollowupId),
                AssignmentDate = DateTime.ParseExact(x.AssignmentDate, DateFormat, CultureInfo.InvariantCulture),
                ToUserId = Guid.Parse(x.ToUserId),
                FromUserId = Guid.Parse(x.FromUserId),
                ActionType = x.ActionType,
                Message = x.Message,
                Priority = x.Priority,
                LastFollowupAssignmentId = string.IsNullOrEmpty(x.LastFollowupAssignmentId) ? Guid.Empty : Guid.Parse(x.LastFollowupAssignmentId),
                CCUsers = string.IsNullOrEmpty(x.CCUsers) ? new List<FollowupAssignmentCCItem>() : JsonConvert.DeserializeObject<List<FollowupAssignmentCCItem>>(x.CCUsers)
            };
        }

        public FollowupAssignmentDB ToDB()
        {
            // Always writes the Guid's text for LastFollowupAssignmentId and a JSON array for
            // CCUsers, even when the list is empty.
            return new FollowupAssignmentDB
            {
                ID = ID,
                IsSync = IsSync,
                FollowupAssignmentId = FollowupAssignmentId.ToString(),
                FollowupId = FollowupId.ToString(),
                AssignmentDate = AssignmentDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                ToUserId = ToUserId.ToString(),
                FromUserId = FromUserId.ToString(),
                ActionType = ActionType,
                Message = Message,
                Priority = Priority,
                LastFollowupAssignmentId = LastFollowupAssignmentId.ToString(),
                CCUsers = JsonConvert.SerializeObject(CCUsers)
            };
        }
    }

    public class FollowupAssignmentCCItem
    {
        public Guid CCUserId { get; set; }
        public string CCUserName { get; set; }
    }
}
