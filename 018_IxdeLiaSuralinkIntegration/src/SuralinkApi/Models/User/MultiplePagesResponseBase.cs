/*
 * Paged response shape: Data holds one page, and the paging loop stops once NextPage is null.
 */
using System.Collections.Generic;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

public class MultiplePagesResponseBase<TDataModel>
{
    public List<TDataModel> Data { get; set; }

    public string NextPage { get; set; }
}
