/*
 * Describes one output target of a match parameter: the first cell where results go, the document
 * group whose result is written there, and a node of per-output settings such as the force-match
 * option and the fuzzy matching flag. Rounding values are not stored here but are read from and
 * written to the owning MatchParameter. Setting the force-match option spreads it to all outputs
 * of the same document group in the enclosing MatchTemplate. ToXML writes only the range and
 * group, and FromXML maps unknown group names to the all-documents group.
 */
using IxdeLia.Serialization.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using QualeZo.Models;
using static QualeZo.Resources.CoreResources;
using System;
using QualeZo.Utils;
using IxdeLia.Serialization.Xml.Attributes;

namespace QualeZo.DocumentMatching
{
    public class OutputColumn : Serializable
    {

        [XMLAttr]
        public static readonly string XMLAttributeRange = "range";
        [XMLAttr]
        public static readonly string XMLAttributeDocumentGroup = "documentgroup";
        public static readonly string XMLName = "output";
        public static readonly string GroupXMLName = "outputs";

        private GroupNode<Setting> settings;
        /// <summary>
        /// Owning parameter; when null, HasOptionEnabled skips the parameter checks, but Rounding
        /// and PercentageRounding dereference it without a check.
        /// </summary>
        private readonly MatchParameter matchParameter;

        /// <summary>
        /// The first cell is included in the range
        /// </summary>
        public CellLocation FirstCell { get; set; }

        public DocumentGroup Group { get; set; }

        public GroupNode<Setting> Settings
        {
            get => settings;
            set
            {
                // The previous node is taken out of serialization before it is replaced. Assigning
                // the same instance again, or assigning for the first time, removes nothing.
                if (settings != null && settings != value)
                {
                    settings.RemoveFromSerialization();
                }
                settings = value;
            }
        }

        /// <summary>
        /// Value of the selected option in combobox
        /// </summary>
        public string ForceMatchSelectedOption
        {
            get
            {
                // Only a StringSetting with the force-match name counts; if it is missing or of
                // another type, the None option is reported.
                var settingForceMatch = Settings.FirstOrDefault(setting => setting.Name == DocumentMatchingSettingForceMatchName);
                if (settingForceMatch is StringSetting)
                {
                    return (settingForceMatch as StringSetting).Value;
                }

                return DocumentMatchingSettingForceMatch_None;
            }

            set
            {
                // The value goes to all outputs of this column's document group, not only this
                // one, and the root XML refresh is requested afterwards.
                SetForceMatchOption(value);
                RequestRootXMLRefresh();
            }
        }


        public List<string> ForceMatchSelectedOptions
        {
            get
            {
                // A new list is built on each read, in the order None, row of table, page of
                // document.
                return new List<string>
                {
                    DocumentMatchingSettingForceMatch_None,
                    DocumentMatchingSettingForceMatch_RowOfTable,
                    DocumentMatchingSettingForceMatch_PageOfDocument
                };
            }
        }


        /// <summary>
        /// Returns true if one option is enabled that influences the target/output
        /// </summary>
        public bool HasOptionEnabled
        {
            get
            {
                var hasInfluencingOption = false;
                var isSubscribedForForceMatch = false;
                if (matchParameter != null)
                {
                    // The parameter counts as influencing when it is marked required, has any
                    // decimal setting above zero, or has fuzzy or partial text matching on.
                    hasInfluencingOption = matchParameter.Settings.OfType<BooleanSetting>().Any(setting => setting.Name == DocumentMatchingSettingRequired && setting.Value) ||
                          matchParameter.Settings.OfType<DecimalSetting>().Any(setting => setting.Value > 0) ||
                          matchParameter.FuzzyTextMatchingEnabled ||
                          matchParameter.PartialTextMatchingEnabled;

                    // check if parent has output columns that meddle with this output column
                    // e.g. force match is enabled
                    isSubscribedForForceMatch = (matchParameter.Parent as GroupNode<MatchParameter>)
                        .Any(mp => mp.OutputColumns.Any(o => o.Group == Group && o.ForceMatchEnabled()));
                }

                // Output-level decimal settings count when nonzero, negatives included, unlike the
                // parameter-level check, which needs a value above zero. The force-match part is
                // true when any parameter in the same group node, this one included, has an output
                // of the same document group with force match on.
                return FuzzyTextMatchingEnabled || Settings.OfType<DecimalSetting>().Any(setting => setting.Value != 0) || isSubscribedForForceMatch || hasInfluencingOption ;
            }
        }

        public bool FuzzyTextMatchingEnabled
        {
            get
            {
                // Any setting with the fuzzy name is cast to BooleanSetting; the flag is true only
                // when that value is true, and false when no such setting exists.
                return Settings.Any(setting => setting.Name == DocumentMatchingSettingFuzzyTextMatch && (setting as BooleanSetting).Value);
            }
            set
            {
                // Returning early on an unchanged value also skips the XML refresh. It also means
                // setting false while no setting exists stops here, so the add branch below only
                // ever runs for true.
                if (FuzzyTextMatchingEnabled == value)
                {
                    return;
                }

                var boolSetting = Settings.FirstOrDefault(setting => setting.Name == DocumentMatchingSettingFuzzyTextMatch) as BooleanSetting;

                if (boolSetting != null)
                {
                    boolSetting.Value = value;
                }
                else
                {
                    if (value)
                    {
                        Settings.Add(new BooleanSetting(Settings, null)
                        {
                            Name = DocumentMatchingSettingFuzzyTextMatch,
                            Value = value
                        });
                    }
                }

                RequestRootXMLRefresh();
            }
        }

        public bool RoundingEnabled
        {
            get
            {
                // new decimal(0, 0, 0, false, 1) is zero with one decimal place, so rounding
                // counts as enabled for any positive value, such as 0.5 or 1, and disabled for 0
                // or a negative amount.
                return this.Rounding > new decimal(0, 0, 0, false, 1);
            }
        }

        public decimal Rounding
        {
            get
            {
                return matchParameter.Rounding;
            }
            set
            {
                matchParameter.Rounding = value;
            }
        }

        public bool PercentageRounding
        {
            get
            {
                return matchParameter.PercentageRounding;
            }

            set
            {
                matchParameter.PercentageRounding = value;
            }
        }

        /// <summary>
        /// Settings is assigned through its property, which detaches nothing here because the field
        /// is still null.
        /// </summary>
        public OutputColumn(MatchParameter matchParameter, Serializable parent, string guid = null) : base(parent, guid)
        {
            this.matchParameter = matchParameter;
            this.Settings = new GroupNode<Setting>("settings", "setting", this, null);
        }

        /// <summary>
        /// Returns true if some of the settings is not for "match anywhere in document"
        /// </summary>
        /// <returns></returns>
        public bool ForceMatchEnabled()
        {
            // Only the row-of-table and page-of-document options count; None or any other stored
            // text gives false.
            return ForceMatchSelectedOption == DocumentMatchingSettingForceMatch_PageOfDocument
                || ForceMatchSelectedOption == DocumentMatchingSettingForceMatch_RowOfTable;
        }

        public void RemoveSetting(string settingName)
        {
            // Removes only the first setting with that name; a later duplicate stays, and no XML
            // refresh is requested.
            var setting = Settings.FirstOrDefault((setting) => setting.Name == settingName);

            if (setting != null)
            {
                Settings.Remove(setting);
            }
        }

        #region serialization

        public override XElement ToXML()
        {
            // The range attribute is written from a valid first cell, or as the no-output marker
            // when the cell is flagged that way. With no first cell, no range is written, and
            // FromXML then leaves FirstCell null.
            var element = new XElement(XMLName);

            // save range
            if (FirstCell?.IsValid() ?? false)
            {
                element.SetAttributeValue(XMLAttributeRange, FirstCell.GetAddress());
            }
            else if (FirstCell?.IsNoOutput() ?? false)
            {
                element.SetAttributeValue(XMLAttributeRange, CellLocationNoOutput);
            }

            if (Group != null)
            {
                // The group is stored by name only, so FromXML can restore it only if a group with
                // that name is passed in.
                element.SetAttributeValue(XMLAttributeDocumentGroup, Group.Name);
            }

            // settings are handled by GroupNode<OutputColumn>
            return element;
        }

        public static GroupNode<OutputColumn> FromXMLGroup(MatchParameter parent, XElement outputsElement, IEnumerable<DocumentGroup> documentGroups)
        {
            // create outputs group node
            var outputColumns = new GroupNode<OutputColumn>(GroupXMLName, XMLName, parent, null);

            // A null element still yields an empty group node, so callers always get a node back.
            if (outputsElement != null)
            {
                string guid = outputsElement?.Attribute("guid")?.Value;
                if (guid != null)
                {
                    // A guid attribute that is not a valid Guid string makes the Guid constructor
                    // throw a FormatException, which is not caught here.
                    outputColumns.Guid = new Guid(guid);
                }
                // deserialize outputs
                var elements = outputsElement.Elements();
                foreach (var element in elements)
                {
                    var output = OutputColumn.FromXML(parent, outputColumns, element, documentGroups);
                    // FromXML returns null when it fails before constructing the column, and such
                    // elements are skipped.
                    if (output != null)
                    {
                        outputColumns.Add(output);
                    }
                }
            }
            return outputColumns;
        }

        /// <summary>
        /// Deserializes an output. A structure is expected as in <see cref="ToXML"/>
        /// </summary>
        /// <param name="outputElement">The serialized output</param>
        /// <returns>The output represented as index object</returns>
        static OutputColumn FromXML(MatchParameter matchParameter, Serializable parent, XElement outputElement, IEnumerable<DocumentGroup> documentGroups)
        {
            OutputColumn output = null;

            try
            {
                // deserialize document group
                var group = documentGroups.FirstOrDefault(g => g.Name == outputElement.Attribute(XMLAttributeDocumentGroup)?.Value);
                if (group == null)
                {
                    // A missing group attribute, or a name not among documentGroups, maps to the
                    // all-documents group instead of failing.
                    group = DocumentGroup.AllDocumentsGroup;
                }

                string guid = outputElement.Attribute("guid")?.Value;
                output = new OutputColumn(matchParameter, parent, guid);
                output.Group = group;

                // deserialize range to first cell
                var range = outputElement.Attribute(XMLAttributeRange)?.Value;
                // An absent or empty range leaves FirstCell null.
                if (!string.IsNullOrEmpty(range))
                {
                    if (range == CellLocationNoOutput)
                    {
                        // The no-output marker becomes a CellLocation built from the marker text
                        // and the number 1.
                        output.FirstCell = new CellLocation(CellLocationNoOutput, 1);
                    }
                    else
                    {
                        // The address is split into three parts; the first is discarded, and the
                        // column and row build the first cell.
                        var (_, firstCellCol, firstCellRow) = ExcelUtils.ParseAddressParts(range);
                        output.FirstCell = new CellLocation(firstCellCol, firstCellRow);
                    }
                }

                // deserialize settings
                var settingsElem = XmlSerializationHelpers.GetElementByName(outputElement, "settings");
                // Replaces the empty node made by the constructor, which the Settings setter takes
                // out of serialization.
                output.Settings = Setting.FromXMLGroup(output, settingsElem);
            }
            catch (Exception e)
            {
                // Errors are only logged. A failure after construction returns a partly filled
                // column; for example, one whose settings failed to parse keeps the constructor's
                // empty settings node. A failure before construction returns null.
                CoreGlobals.Logger?.Error("DeserializeOutputs: Exception for xml " + outputElement?.ToString(), e);
            }

            return output;
        }
        #endregion

        #region private/protected methods

        private void SetForceMatchOption(string value)
        {
            // Outside a MatchTemplate nothing is written, not even to this column, so the getter
            // keeps reporting the old option.
            var matchTemplate = ((matchParameter?.Parent as GroupNode<MatchParameter>)?.Parent as MatchTemplate);
            if (matchTemplate != null)
            {
                // Every output of the same document group receives the value, so the option stays
                // the same across the group.
                var outputs = matchTemplate.GetOutputsForDocumentGroup(Group);

                foreach (var output in outputs)
                {
                    var setting = output.Settings.FirstOrDefault((setting) => setting.Name == DocumentMatchingSettingForceMatchName);

                    // Outputs already holding the value are left alone. A missing setting, or one
                    // with that name but of another type, gets a new StringSetting added next to
                    // it.
                    if (setting is StringSetting && (setting as StringSetting).Value != value)
                    {
                        setting.SetValueFromString(value);
                    }
                    else if (!(setting is StringSetting))
                    {
                        // unexpected..., but create one
                        output.Settings.Add(new StringSetting(this.Settings, null)
                        {
                            Name = DocumentMatchingSettingForceMatchName,
                            Value = value
                        });
                    }
                }
            }
        }

        #endregion
    }
}
