/*
 * One page of engagements, merged across pages by GetMultipleDataPages.
 */
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;

public class EngagementsResponse : MultiplePagesResponseBase<Engagement>
{
}
