/*
 * Plain user record with a username, a password hash, a role and an active flag; it carries no
 * logic.
 */
namespace StockApp.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public bool IsActive { get; set; }
        public string Role { get; set; }
    }
}
