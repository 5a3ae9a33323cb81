using SQLite;

namespace TodoREST
{
    /// <summary>
    /// One value of a project's pick list; GroupID tells which list.
    /// </summary>
    public class ListContentDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string ProjectID { get; set; }
        public int GroupID { get; set; }
        public string Value { get; set; }
    }
}
