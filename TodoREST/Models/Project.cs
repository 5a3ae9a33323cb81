/*
 * Project record nested in the token's case; only its id is read, in ReadToken, and the
 * object-typed fields take whatever the JSON holds.
 */
namespace TodoREST.Models
{
    public class Project
    {
        public int id { get; set; }
        public string name { get; set; }
        public object description { get; set; }
        public object length { get; set; }
        public object interval { get; set; }
        public object isLocked { get; set; }
        public object createdBy { get; set; }
        public object entities { get; set; }
        public object mediaTypes { get; set; }
        public object permissions { get; set; }
    }
}
