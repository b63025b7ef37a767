/*
 * Represents one matching parameter: an input column, a group of output columns and a group of
 * named settings. The partial-text, rounding, percentage-rounding and row-required options are not
 * stored in fields. They live as Setting entries in Settings, found by their resource name. Each
 * setter reads the current value first and returns early if nothing changes. Otherwise it updates
 * or adds the entry and then calls RequestRootXMLRefresh. FromXML rebuilds a parameter from its
 * settings, input and outputs child elements, and FromXMLGroup collects every parameter under one
 * parameters element.
 */
using IxdeLia.Serialization.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models;
using QualeZo.Resources;
using QualeZo.Utils;

namespace QualeZo.DocumentMatching
{
    public class MatchParameter : Serializable
    {
        public static readonly string GroupXMLName = "parameters";
        public static readonly string XMLName = "parameter";

        /// <summary>
        /// Attribute name for the DataType value, written by ToXML and read back by FromXML.
        /// </summary>
        [XMLAttr] public static readonly string XMLAttributeDataType = "datatype";
        public InputColumn InputColumn { get; set; }

        private GroupNode<Setting> settings;

        public GroupNode<Setting> Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Replacing the group detaches the old one from serialization. Reassigning the
                // same instance, or the first assignment from the constructor while the field is
                // still null, detaches nothing.
                if (settings != null && settings != value)
                {
                    settings.RemoveFromSerialization();
                }

                settings = value;
            }
        }

        private GroupNode<OutputColumn> outputColumns;

        public GroupNode<OutputColumn> OutputColumns
        {
            get
            {
                return outputColumns;
            }
            set
            {
                if (outputColumns != null && outputColumns != value)
                {
                    outputColumns.RemoveFromSerialization();
                }

                outputColumns = value;
            }
        }

        /// <summary>
        /// Checks whether fuzzy matching is enabled for all outputs.
        /// </summary>
        public bool FuzzyTextMatchingEnabled { 
            get
            {
                // An empty output list reports false. Without this check, All would return true
                // for an empty sequence.
                if (OutputColumns.Count > 0)
                {
                    return OutputColumns.All(o => o.FuzzyTextMatchingEnabled);
                } else
                {
                    return false;
                }
            }
            set
            {
                // Pushes the flag to every output. With no outputs, only the refresh request has
                // an effect.
                foreach (OutputColumn col in OutputColumns)
                {
                    col.FuzzyTextMatchingEnabled = value;
                }
                RequestRootXMLRefresh();
            }
        }

        public bool PartialTextMatchingEnabled
        {
            get
            {
                // True only when an entry with the partial-text name exists and its Value is true;
                // a missing entry reads as false.
                return Settings.Any(setting => (setting.Name == CoreResources.DocumentMatchingSettingPartialTextMatch) && ((setting as BooleanSetting).Value == true));
            }
            set
            {
                // A missing entry is only created when enabling. Disabling with no entry already
                // reads false, so it returns here.
                if (PartialTextMatchingEnabled == value) { return; }

                BooleanSetting setting = Settings.FirstOrDefault(setting => (setting.Name == CoreResources.DocumentMatchingSettingPartialTextMatch)) as BooleanSetting;
                if (setting != null)
                {
                    setting.Value = value;
                }
                else if (value)
                {
                    Settings.Add(new BooleanSetting(parent:Settings) { Name = CoreResources.DocumentMatchingSettingPartialTextMatch, Value = true });
                }
                RequestRootXMLRefresh();
            }
        }

        /// <summary>
        /// Input stating the maximum difference between 2 values before it should be considered a match
        /// </summary>
        public decimal Rounding
        {
            get
            {
                // A missing entry reads as zero, and a stored negative value is clamped. For
                // example, a stored -0.5 reads as 0.
                DecimalSetting setting = Settings.FirstOrDefault(setting => (setting.Name == CoreResources.DocumentMatchingSettingRounding)) as DecimalSetting;
                decimal val= setting?.Value ?? decimal.Zero;

                if (val < decimal.Zero)
                {
                    val = decimal.Zero;
                }

                return val;
            }
            set
            {
                // Negative input is clamped before comparing. For example, setting -2 with no
                // entry gives 0, which equals the current 0, so nothing is written.
                if (value < decimal.Zero)
                {
                    value = decimal.Zero;
                }

                if(Rounding == value)
                {
                    return;
                }

                DecimalSetting setting = Settings.FirstOrDefault(setting => (setting.Name == CoreResources.DocumentMatchingSettingRounding)) as DecimalSetting;

                if (setting != null)
                {
                    setting.Value = value;
                }
                else if (System.Math.Abs(value) > decimal.Zero)
                {
                    Settings.Add(new DecimalSetting(parent: Settings) { Name = CoreResources.DocumentMatchingSettingRounding, Value = value });
                }
                RequestRootXMLRefresh();
            }
        }

        public bool PercentageRounding
        {
            get
            {
                // Same lookup pattern as PartialTextMatchingEnabled, keyed on the
                // percentage-rounding resource name.
                return Settings.Any(setting => (setting.Name == CoreResources.DocumentMatchingPercentageRounding) && ((setting as BooleanSetting).Value == true));
            }
            set
            {
                if (PercentageRounding == value) { return; }

                BooleanSetting setting = Settings.FirstOrDefault(setting => (setting.Name == CoreResources.DocumentMatchingPercentageRounding)) as BooleanSetting;
                if (setting != null)
                {
                    setting.Value = value;
                }
                else if (value)
                {
                    Settings.Add(new BooleanSetting(parent: Settings) { Name = CoreResources.DocumentMatchingPercentageRounding, Value = true });
                }
                RequestRootXMLRefresh();
            }
        }

        public bool RowRequired
        {
            get
            {
                // True only when the required-row entry exists and is true.
                return Settings.Any(setting => (setting.Name == CoreResources.DocumentMatchingSettingRequired) && ((setting as BooleanSetting).Value == true));
            }
            set
            {
                if (RowRequired == value) { return; }

                BooleanSetting setting = Settings.FirstOrDefault(setting => (setting.Name == CoreResources.DocumentMatchingSettingRequired)) as BooleanSetting;
                if (setting != null)
                {
                    setting.Value = value;
                } else if (value )
                {
                    Settings.Add(new BooleanSetting(parent: Settings) { Name = CoreResources.DocumentMatchingSettingRequired, Value = true });
                }
                RequestRootXMLRefresh();
            }
        }

        /// <summary>
        /// Defaults to General. FromXML overwrites it only when the datatype attribute is present.
        /// </summary>
        public DataType DataType { get; set; } = DataType.General;

        public MatchParameter(Serializable parent = null, string guid = null) : base(parent, guid)
        {
            // Each new parameter starts with empty groups. Because both fields are still null
            // here, the setters detach nothing.
            Settings = new GroupNode<Setting>("settings", "setting", this);
            OutputColumns = new GroupNode<OutputColumn>(OutputColumn.GroupXMLName, OutputColumn.XMLName, this);
        }

        public OutputColumn AddOutput()
        {
            // The output gets this parameter as owner and the OutputColumns group as its
            // serialization parent before it is added.
            OutputColumn output = new OutputColumn(this, parent: OutputColumns);
            OutputColumns.Add(output);
            return output;
        }

        public bool FuzzyTextMatchingEnabledForDocumentGroup(DocumentGroup documentGroup)
        {
            // Unlike FuzzyTextMatchingEnabled, this needs just one output of the given group with
            // fuzzy matching enabled.
            return OutputColumns.Count > 0 && OutputColumns.Any(o => o.Group == documentGroup && o.FuzzyTextMatchingEnabled);
        }

        public bool RoundingEnabledForDocumentGroup(DocumentGroup documentGroup)
        {
            // A positive parameter-wide Rounding enables rounding for every group. For example,
            // Rounding 0.01 returns true whatever the outputs say. Otherwise an output of that
            // group must have RoundingEnabled.
            return Rounding > 0.0M || (OutputColumns.Count > 0 && OutputColumns.Any(o => o.Group == documentGroup && o.RoundingEnabled));
        }

        public override XElement ToXML()
        {
            // Only the element name and datatype attribute are set here; this method adds no child
            // elements.
            XElement element = new XElement(XMLName);
            element.SetAttributeValue(XMLAttributeDataType, DataType.ToString());
            return element;
        }

        public static MatchParameter FromXML(Serializable parent, XElement element, IEnumerable<DocumentGroup> documentGroups)
        {
            MatchParameter deserializedParameter = null;
            try
            {
                // All three children are looked up by name in the same fixed namespace, and a
                // missing one yields null.
                XElement settingsElement = XmlSerializationHelpers.GetElementByName(element, "settings", "http://ixdelia");
                XElement inputElement = XmlSerializationHelpers.GetElementByName(element, InputColumn.XMLName, "http://ixdelia");
                XElement outputsElement = XmlSerializationHelpers.GetElementByName(element, OutputColumn.GroupXMLName, "http://ixdelia");

                // A parameter without an input element is rejected, and FromXMLGroup skips the
                // null result.
                if (inputElement == null)
                {
                    return null;
                }

                // A missing guid attribute passes null to the constructor.
                string guid = element.Attribute("guid")?.Value;
                deserializedParameter = new MatchParameter(parent, guid);

                string typeString = element.Attribute(XMLAttributeDataType)?.Value;
                if (typeString != null)
                {
                    // Enum.Parse throws on a name that is not a DataType member. The catch below
                    // handles it, and the parameter already built is still returned.
                    deserializedParameter.DataType = (DataType)System.Enum.Parse(typeof(DataType), typeString);
                }

                // The input is assigned only when it parses, so InputColumn can stay null.
                InputColumn input = InputColumn.FromXML(deserializedParameter, inputElement);
                if (input != null)
                {
                    deserializedParameter.InputColumn = input;
                }

                // Assigning through the setters detaches the empty groups the constructor created
                // before installing the parsed ones.
                deserializedParameter.OutputColumns = OutputColumn.FromXMLGroup(deserializedParameter, outputsElement, documentGroups);
                deserializedParameter.Settings = Setting.FromXMLGroup(deserializedParameter, settingsElement);
            } catch (System.Exception e)
            {
                // Errors are logged and swallowed. After construction, a failure returns a partly
                // filled parameter rather than null.
                CoreGlobals.Logger?.Error($"DeserializeMatchParameter: Exception for xml {element}", e);
            }


            return deserializedParameter;
        }

        public static GroupNode<MatchParameter> FromXMLGroup(Serializable parent, XElement parametersElement, IEnumerable<DocumentGroup> documentGroups)
        {
            // A group node is always returned. A null parametersElement yields an empty group.
            GroupNode<MatchParameter> node = new GroupNode<MatchParameter>(GroupXMLName, new[] { XMLName }, parent: parent);
            if (parametersElement != null)
            {
                string guid = parametersElement?.Attribute("guid")?.Value;
                if (guid != null)
                {
                    // System.Guid's constructor throws on a malformed string, and nothing in this
                    // method catches it.
                    node.Guid = new System.Guid(guid);
                }

                foreach (XElement parameterElement in XmlSerializationHelpers.GetElementsByName(parametersElement, XMLName, "http://ixdelia"))
                {
                    MatchParameter deserializedParameter = MatchParameter.FromXML(node, parameterElement, documentGroups);
                    // Parameters that FromXML returned as null are dropped, so the group holds
                    // only successfully created ones.
                    if (deserializedParameter != null)
                    {
                        node.Add(deserializedParameter);
                    }
                    
                }

            }
            return node;
        }
    }
}
