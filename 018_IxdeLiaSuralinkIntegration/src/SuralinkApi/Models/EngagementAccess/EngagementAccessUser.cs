/*
 * Entry of an engagement's access list; CheckUserAccess compares only UserId against the user.
 */
namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementAccess;

public class EngagementAccessUser
{
    public int UserId { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Uuid { get; set; }
}
