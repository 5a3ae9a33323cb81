/*
 * Decoded token payload; ReadToken uses only case.project.id from it.
 */
namespace TodoREST.Models
{
    class Payload
    {
        public Case @case { get; set; }
        public int iat { get; set; }
        public int exp { get; set; }
        public string iss { get; set; }
    }
}
