using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;
using IxdeLia.SuralinkIntegration.ViewModels;

namespace IxdeLia.SuralinkIntegration.Mappers
{
    /// <summary>
    /// Maps engagements between the SuraLink model and the list rows; row text is never null.
    /// </summary>
    public static class EngagementMapper
    {
        public static EngagementViewModel ToViewModel(Engagement engagement)
        {
            return new EngagementViewModel
            {
                Id = engagement.Id,
                Name = engagement.Name ?? string.Empty,
                ClientName = engagement.ClientName ?? string.Empty,
                State = engagement.State.ToString(),
                CreatedOn = engagement.CreatedAt?.ToShortDateString() ?? string.Empty,
                DueDate = engagement.DueDate?.ToShortDateString() ?? string.Empty
            };
        }

        public static Engagement ToSuraLinkModel(EngagementViewModel engagement)
        {
            // Dates are not mapped back, and null text stays null here.
            return new Engagement
            {
                Id = engagement.Id,
                Name = engagement.Name,
                ClientName = engagement.ClientName,
                State = int.TryParse(engagement.State, out var state) ? state : 0
            };
        }
    }
}
