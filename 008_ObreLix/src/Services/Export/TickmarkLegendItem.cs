/*
 * One legend row: a tickmark string and its description, with the ReviewStatus and ReviewType it
 * belongs to, all set through the constructor.
 */
using QualeZo.Models;

namespace ObreLix.Services.Export
{
    public struct TickmarkLegendItem
    {
        public string Tickmark { get; set; }
        public string Description { get; set; }

        public ReviewStatus Status { get; set; }

        public ReviewType Type { get; set; }

        public TickmarkLegendItem(string _tickmark, string _description, ReviewStatus _status, ReviewType _type)
        {
            Tickmark = _tickmark;
            Description = _description;
            Status = _status;
            Type = _type;
        }
    }
}
