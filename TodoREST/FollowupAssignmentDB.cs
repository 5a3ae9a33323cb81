/*
 * SQLite-net table row for a followup assignment, keyed by an auto-increment ID as well as its
 * string FollowupAssignmentId.
 */
using SQLite;

namespace TodoREST
{
	public class FollowupAssignmentDB
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public int IsSync { get; set; }

		[Indexed(Name = "PrimaryGuidKey", Unique = false, Order = 1)]
		public string FollowupAssignmentId { get; set; }

		/// <summary>
		/// FollowupId then AssignmentDate form one composite index; the date is text, so it sorts
		/// as a string.
		/// </summary>
		[Indexed(Name = "FollowupIndex", Unique = false, Order = 1)]
		public string FollowupId { get; set; }

		[Indexed(Name = "FollowupIndex", Unique = false, Order = 2)]
		public string AssignmentDate { get; set; }

		public string ToUserId { get; set; }

		public string FromUserId { get; set; }

		public byte ActionType { get; set; }

		public string Message { get; set; }

		public byte Priority { get; set; }

		public string CCUsers { get; set; }

		public string LastFollowupAssignmentId { get; set; }
	}
}
