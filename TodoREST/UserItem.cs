/*
 * Turns a stored user row, whose id is a string, into the UserItem the app works with. IsAdmin is
 * decided by an exact, case-sensitive match on the group name.
 */
using System;
using SQLite;

namespace TodoREST
{
    public class UserDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed]
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserGroupName { get; set; }
    }

    public class UserItem
    {
        public Guid UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserGroupName { get; set; }

        /// <summary>
        /// Supervisors, managers and directors approve; marketing users own forms.
        /// </summary>
        public bool IsAdmin => UserGroupName == "SPV-MKT" || UserGroupName == "MGR-MKT" || UserGroupName == "DIRECTOR";

        public static UserItem FromDB(UserDB x)
        {
            // Password isn't copied, since UserDB has no such column. Guid.Parse throws when
            // UserId is null or not a GUID.
            return new UserItem { UserID = Guid.Parse(x.UserId), UserName = x.UserName, UserGroupName = x.UserGroupName };
        }
    }
}
