/*
 * Plain data holder for a connection, email, password, client id and a redirect flag, with no
 * logic.
 */
namespace AldaNia.Model
{
    public class CreateUser
    {
        public string connection { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string client_id { get; set; }
        public bool includeEmailInRedirect { get; set; }
    }
}
