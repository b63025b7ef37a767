/*
 * Request body naming the files, the questions and a feature type to start a run with.
 */
using System.Collections.Generic;

namespace QualeZo.Services.Api.Models.DocuMine.Request
{
    public class StartDocuMineRequest
    {
        public List<string> FileNames { get; set; }
        public List<string> Questions { get; set; }
        public string FeatureType { get; set; }
    }
}
