/*
 * Client record; SuraLinkApi.GetClientName reads OrganizationName from the first returned entry.
 */
namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;

public class ClientInfo
{
    public int Id { get; set; }

    public string OrganizationName { get; set; }
}
