/*
 * One input column of a match parameter: a cell range plus an optional header name, converted to
 * and from an XML "input" element. FromXML fills in default cells when attributes are absent and
 * decides the header flag, and HeaderName only holds a value while FirstRowIsHeader is true.
 */
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models;
using QualeZo.Utils;
using System.Xml.Linq;

namespace QualeZo.DocumentMatching;

public class InputColumn : Serializable
{
    [XMLAttr]
    public static readonly string XMLAttributeRange = "range";

    [XMLAttr]
    public static readonly string XMLAttributeRange_last = "range_last";

    [XMLAttr]
    public static readonly string XMLAttributeName = "name";

    public static readonly string XMLName = "input";
    private bool firstRowIsHeader;
    private string headerName = string.Empty;

    public InputColumn(Serializable parent = null, CellLocation firstCell = null, CellLocation lastCell = null, string guid = null) : base(parent, guid)
    {
        FirstCell = firstCell;
        LastCell = lastCell;
    }

    /// <summary>
    /// Once true it stays true. While false, each read checks whether the column sits under a
    /// MatchParameter, in a GroupNode of MatchParameter, inside a MatchTemplate with
    /// HeadersIncluded, and caches true if so.
    /// </summary>
    public bool FirstRowIsHeader
    {
        get
        {
            if (firstRowIsHeader)
            {
                return firstRowIsHeader;
            }

            if (Parent is MatchParameter matchParameter && matchParameter.Parent is GroupNode<MatchParameter> groupNode && groupNode.Parent is MatchTemplate template && template.HeadersIncluded)
            {
                firstRowIsHeader = true;
            }

            return firstRowIsHeader;
        }
        private set => firstRowIsHeader = value;
    }

    /// <summary>
    /// Reads give empty text and writes store empty text while FirstRowIsHeader is false, so the
    /// header flag has to be set before the name.
    /// </summary>
    public string HeaderName
    {
        get => FirstRowIsHeader ? headerName : string.Empty;
        set => headerName = FirstRowIsHeader ? value : string.Empty;
    }

    public CellLocation FirstCell { get; set; }

    public CellLocation LastCell { get; set; }

    public override XElement ToXML()
    {
        var inputElement = new XElement(XMLName);

        // Only valid cells are written; a missing or invalid cell leaves its attribute out.
        if (FirstCell?.IsValid() ?? false)
        {
            inputElement.SetAttributeValue(XMLAttributeRange, FirstCell.GetAddress());
        }

        if (LastCell?.IsValid() ?? false)
        {
            inputElement.SetAttributeValue(XMLAttributeRange_last, LastCell.GetAddress());
        }

        if (FirstRowIsHeader)
        {
            inputElement.SetAttributeValue(XMLAttributeName, HeaderName);
        }

        return inputElement;
    }

    public static InputColumn FromXML(Serializable parent, XElement inputElement)
    {
        InputColumn inputColumn = null;
        if (inputElement != null)
        {
            var guid = inputElement.Attribute("guid")?.Value;
            var range = inputElement.Attribute(XMLAttributeRange)?.Value;
            var range_last = inputElement.Attribute(XMLAttributeRange_last)?.Value;
            var headerName = inputElement.Attribute(XMLAttributeName)?.Value;
            string firstCol;
            int firstRow;
            // With no range attribute the column starts at A1.
            if (string.IsNullOrEmpty(range))
            {
                firstCol = "A";
                firstRow = 1;
            }
            else
            {
                (_, firstCol, firstRow) = ExcelUtils.ParseAddressParts(range);
            }
            string lastCol;
            int lastRow;
            // With no range_last attribute, the column runs down the first column to row 1048576.
            if (string.IsNullOrEmpty(range_last))
            {
                lastCol = firstCol;
                lastRow = 1048576;
            }
            else
            {
                (_, lastCol, lastRow) = ExcelUtils.ParseAddressParts(range_last);
            }

            inputColumn = new InputColumn(parent, new CellLocation(firstCol, firstRow), new CellLocation(lastCol, lastRow), guid);
            // A column read without range_last counts as having a header row, and this is set
            // before HeaderName so the name is kept rather than emptied.
            inputColumn.FirstRowIsHeader = string.IsNullOrEmpty(range_last);
            inputColumn.HeaderName = headerName ?? string.Empty;
        }
        return inputColumn;
    }
}
