/*
 * A case as carried in the token payload, with its project.
 */
namespace TodoREST.Models
{
    public class Case
    {
        public int id { get; set; }
        public string name { get; set; }
        public Project project { get; set; }
    }
}
