/*
 * Engagement record from the paged engagements listing; SuraLinkApi overwrites ClientName
 * afterward with a separate client lookup by ClientId.
 */
using System;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;

public class Engagement
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    public string ClientName { get; set; }

    public string Name { get; set; }

    public int State { get; set; }

    public DateTime? DueDate { get; set; }

    public DateTime? CreatedAt { get; set; }

    public string CustomId { get; set; }
}
