/*
 * Login body serialized to JSON for the token request: case id and app login.
 */
namespace TodoREST.Models
{
    class User
    {
        public int caseId { get; set; }
        public string appLogin { get; set; }

        public User(int id, string password)
        {
            caseId = id;
            appLogin = password;
        }

        public User()
        {
        }
    }
}
