/*
 * Firm user record; SuraLinkApi looks users up by Id or case-insensitive Email, and Role Admin
 * skips access checks.
 */
namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

public class FirmUser
{
    public int Id { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public Role Role { get; set; }

    public string CustomId { get; set; }

    public string Email { get; set; }
}
