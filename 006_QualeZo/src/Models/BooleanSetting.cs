/*
 * Stores a true/false setting that round-trips through Setting.ToXML and Setting.FromXML under the
 * type name "boolean".
 */
using System.Globalization;

namespace QualeZo.Models;

public class BooleanSetting : Setting
{
    public bool Value { get; set; }

    public BooleanSetting(Serializable? parent, string? guid = null) : base(parent, guid)
    {
    }

    public override void SetValueFromString(string stringValue)
    {
        // bool.Parse accepts "true" or "False" in any case and throws on anything else, which
        // Setting.FromXML catches and logs.
        Value = bool.Parse(stringValue);
    }

    protected override string GetValueString()
    {
        return Value.ToString(CultureInfo.InvariantCulture);
    }

    protected override string GetTypeString()
    {
        return "boolean";
    }
}
