using System.Collections.Generic;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// State shared by the screens of one window: the signed-in user, the cached engagements, the
    /// chosen one and the result sent back when the window closes.
    /// </summary>
    public class AppContext
    {
        public FirmUser User { get; set; }

        public List<Engagement> Engagements { get; set; }

        public Engagement SelectedEngagement { get; set; }

        public ResultEventArgs ResultEventArgs { get; set; } = new ResultEventArgs(false);
    }
}
