/*
 * Stores a decimal setting that is parsed and written with the invariant culture under the type
 * name "decimal", so a saved value reads back the same on any machine.
 */
using System.Globalization;

namespace QualeZo.Models;

public class DecimalSetting : Setting
{
    public decimal Value { get; set; }

    public DecimalSetting(Serializable? parent, string? guid = null) : base(parent, guid) { }

    public override void SetValueFromString(string stringValue)
    {
        // NumberStyles.Any also accepts group separators and exponents, so "1,234.5" reads as
        // 1234.5 and "1.5E2" as 150.
        Value = decimal.Parse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture);
    }

    protected override string GetValueString()
    {
        return Value.ToString(CultureInfo.InvariantCulture);
    }

    protected override string GetTypeString()
    {
        return "decimal";
    }
}
