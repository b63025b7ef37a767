/*
 * Stores a text setting as given, under the type name "string".
 */
namespace QualeZo.Models;

public class StringSetting : Setting
{
    public string? Value { get; set; }

    public StringSetting(Serializable? parent, string? guid = null) : base(parent, guid) { }

    public override void SetValueFromString(string stringValue)
    {
        Value = stringValue;
    }

    protected override string? GetValueString()
    {
        // A null Value makes Setting.ToXML drop the value attribute, and Setting.FromXML then
        // skips that setting when it reads it back.
        return Value;
    }

    protected override string? GetTypeString()
    {
        return "string";
    }
}
