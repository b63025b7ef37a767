/*
 * One page of firm users, merged across pages by GetMultipleDataPages.
 */
namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

public class FirmUsersResponse : MultiplePagesResponseBase<FirmUser>
{
}
