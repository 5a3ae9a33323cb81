/*
 * Tree-shaped choice options parsed from JSON lists, plus a holder that pairs a found node with
 * its parent.
 */
namespace TodoREST.Models
{
    public class AppChoiseType
    {
        public int id { get; set; }
        int? parent { get; set; }
        public AppChoiseType[] children { get; set; }
        public string label { get; set; }
        public int? project { get; set; }
        public bool? allowText { get; set; }
    }

    public class SearchResult {
        public AppChoiseType Found, Parent;
    }
}
