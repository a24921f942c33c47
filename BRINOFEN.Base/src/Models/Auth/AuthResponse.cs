/*
 * Holds a login reply: a numeric status, name, email, user id, user token and login type.
 */
namespace BRINOFEN.Base.Models.Auth
{
    public class AuthResponse
    {
        public int Status { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
        public string UserToken { get; set; }
        public string LoginType { get; set; }
    }
}
