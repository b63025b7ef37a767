/*
 * Lists the contract fields that extraction can report, each tied by a Description attribute to
 * its display label, such as EffectiveDate to "Effective Date".
 */
using System.ComponentModel;

namespace QualeZo.Models
{
    public enum ContractExtractionKey
    {
        [Description("Effective Date")]
        EffectiveDate,
        [Description("Execution Date")]
        ExecutionDate,
        [Description("Jurisdictions")]
        Jurisdictions,
        [Description("Parties")]
        Parties,
        [Description("Title")]
        Title,
        [Description("Address")]
        Address
    }
}
