/*
 * Holds one matching template: a group of match parameters, each with one input column and a list
 * of output columns tied to document groups, plus a settings group, an optional template sheet and
 * descriptive attributes, and converts the template to and from an XML element. Output columns are
 * added or removed per document group across all parameters at once, and those changes end with
 * RequestRootXMLRefresh unless the caller passes false. IsReadyForRunning runs an ordered chain of
 * checks and reports the first failure, and later checks rely on earlier ones having passed.
 * PresetOutputsWhenAtLeastOneEmpty asks a worksheet reader for an empty area right of the inputs
 * and places missing output cells there. FromXML rebuilds the template from its child elements,
 * returns null when it finds no parameters, and derives CurrentStep when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Interfaces;
using QualeZo.Models;
using QualeZo.Utils;
using IxdeLia.Serialization.Xml;

namespace QualeZo.DocumentMatching
{
    public class MatchTemplate : Serializable
    {
        /// <summary>
        /// Backing fields for Parameters and Settings, so their setters can see and detach the
        /// group being replaced.
        /// </summary>
        private GroupNode<MatchParameter> parameters;
        private GroupNode<Setting> settings;

        /// <summary>
        /// Attribute names shared by ToXML and FromXML; changing one changes both the written and
        /// the read XML.
        /// </summary>
        [XMLAttr] public static readonly string XMLAttributeId = "id";
        [XMLAttr] public static readonly string XMLAttributeType = "type";
        [XMLAttr] public static readonly string XMLAttributeName = "name";
        [XMLAttr] public static readonly string XMLAttributeDescription = "description";
        [XMLAttr] public static readonly string XMLAttributeForSheet = "forsheet";
        [XMLAttr] public static readonly string XMLAttributeHeadersIncluded = "headersincluded";
        [XMLAttr] public static readonly string XMLAttributeCreatedOn = "createdon";
        [XMLAttr] public static readonly string XMLAttributeCurrentStep = "currentstep";

        // ReSharper disable once UnusedMember.Global
        public static readonly string XMLName = "template";
        public static readonly string GroupXMLName = "matchtemplates";

        public string Id { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool HeadersIncluded { get; set; }

        public string ForSheet { get; set; }
        
        /// <summary>
        /// Not written by ToXML or read by FromXML, so its value is lost on an XML round trip.
        /// </summary>
        public bool TargetsNewSheet { get; set; }

        /// <summary>
        /// UTC DateTime ticks; zero means no creation time is known yet, and ToXML fills it in.
        /// </summary>
        public long CreatedOnTicks { get; set; }

        /// <summary>
        /// Set only by AddTemplateSheet or FromXML; null until one of them runs.
        /// </summary>
        public TemplateSheet TemplateSheet { get; private set; }

        public GroupNode<MatchParameter> Parameters
        {
            get => parameters;
            set
            {
                // When a different group is assigned, RemoveFromSerialization is called on the old
                // one so it is not kept next to the new one; assigning the same instance again
                // does nothing.
                if (parameters != null && !ReferenceEquals(parameters, value))
                {
                    parameters.RemoveFromSerialization();
                }

                parameters = value;
            }
        }

        /// <summary>
        /// ToXML writes this only for values 1 to 3; FromXML keeps any parsed integer as it is.
        /// </summary>
        public int CurrentStep { get; set; } = 1;
        public GroupNode<Setting> Settings
        {
            get => settings;
            set
            {
                if (settings != null && !ReferenceEquals(settings, value))
                {
                    settings.RemoveFromSerialization();
                }

                settings = value;
            }
        }

        public MatchTemplate(Serializable parent = null, string guid = null) : base(parent, guid)
        {
            // Both groups are created with this template as parent. FromXML later replaces them
            // through the setters, which detaches these empty ones.
            Parameters = new GroupNode<MatchParameter>(MatchParameter.GroupXMLName, new[]
            {
                MatchParameter.XMLName
            }, this);
            Settings = new GroupNode<Setting>("settings", "setting", this);
        }

        public MatchParameter AddMatchParameter()
        {
            // The new parameter gets the Parameters group as its parent before it is added to it.
            MatchParameter parameter = new MatchParameter(Parameters);
            Parameters.Add(parameter);
            return parameter;
        }

        public TemplateSheet AddTemplateSheet(string serializedWorkbook)
        {
            // An existing sheet is reused and only its workbook text is replaced, so callers
            // always get the same instance back.
            if (TemplateSheet != null)
            {
                TemplateSheet.SerializedWorkbookWithSheet = serializedWorkbook;
                return TemplateSheet;
            }

            TemplateSheet = new TemplateSheet(serializedWorkbook, this);
            return TemplateSheet;
        }

        public void AddOutputFolder(DocumentGroup folder, bool refreshXml = true)
        {
            // A null folder is a no-op, and no refresh is requested.
            if (folder == null)
            {
                return;
            }

            // Existing outputs for the folder are removed first, matched by group name rather than
            // by reference, so calling this twice still leaves exactly one output per parameter
            // for the folder.
            Parameters.Values.ForEach(mp => mp.OutputColumns.RemoveWhere(o => o.Group != null && o.Group.Name == folder.Name));
            Parameters.Values.ForEach(mp => mp.AddOutput().Group = folder);

            if (refreshXml)
            {
                RequestRootXMLRefresh();
            }
        }

        public void RemoveOutputFolder(DocumentGroup folder, bool refreshXml = true)
        {
            // With no parameters there is nothing to remove, so this returns early and requests no
            // refresh.
            if (folder == null || !Parameters.Any())
            {
                return;
            }

            Parameters.Values.ForEach(mp => mp.OutputColumns.RemoveWhere(o => o.Group != null && o.Group.Name == folder.Name));

            if (refreshXml)
            {
                RequestRootXMLRefresh();
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void RemoveAllOutputFolders(IEnumerable<DocumentGroup> exceptGroups = null, bool refreshXml = false)
        {
            foreach (MatchParameter parameter in Parameters)
            {
                // Outputs with a null group are always kept; with exceptGroups null every grouped
                // output is removed. Unlike the other folder methods, the refresh defaults to off
                // here.
                parameter.OutputColumns.RemoveWhere(o =>
                    o.Group != null && (exceptGroups == null || !exceptGroups.Contains(o.Group)));
            }

            if (refreshXml)
            {
                RequestRootXMLRefresh();
            }
        }

        public bool IsReadyForRunning(Dictionary<DocumentGroup, List<Document>> outputDocumentGroupDocuments, out MatchTemplateValidationError error)
        {
            // The checks run in this order on purpose: the overlap and duplicate-input checks
            // below read InputColumn.FirstCell without null tests and rely on
            // AllParametersHaveInput having passed.
            if (!Parameters.Any())
            {
                error = MatchTemplateValidationError.MissingParameters;
                return false;
            }

            if (!SomeParametersHaveOutput())
            {
                error = MatchTemplateValidationError.NoOutputs;
                return false;
            }

            if (!SomeParametersHaveInput())
            {
                error = MatchTemplateValidationError.NoInputs;
                return false;
            }

            if (!AllParametersHaveInput())
            {
                error = MatchTemplateValidationError.MissingInput;
                return false;
            }

            if (SomeParametersHaveOutputWithoutDocuments(outputDocumentGroupDocuments))
            {
                error = MatchTemplateValidationError.EmptyOutputDocumentGroupFound;
                return false;
            }

            if (SomeInputsOverlapOutputs())
            {
                error = MatchTemplateValidationError.InputOutputOverlap;
                return false;
            }
            
            if (SomeInputsAreDuplicate())
            {
                error = MatchTemplateValidationError.DuplicateInputs;
                return false;
            }

            if (SomeGroupsWithoutOutputValues())
            {
                error = MatchTemplateValidationError.NoOutputValuesForGroup;
                return false;
            }

            if (SomeOutputsAreDuplicate())
            {
                error = MatchTemplateValidationError.DuplicateOutputs;
                return false;
            }

            // A parameter with no output columns fails here too, because its no-output count 0
            // equals its output count 0; SomeParametersHaveOutput above needs only one parameter
            // with an output.
            if (!EachInputHasAtleastOneOutput())
            {
                error = MatchTemplateValidationError.NoOutputForInput;
                return false;
            }

            error = MatchTemplateValidationError.None;
            return true;
        }

        private bool AllParametersHaveInput()
        {
            // A missing InputColumn and a missing FirstCell both count as no input.
            return !Parameters.Any(p => p.InputColumn?.FirstCell == null);
        }

        private bool SomeParametersHaveOutputWithoutDocuments(Dictionary<DocumentGroup, List<Document>> outputDocumentGroupsDocuments)
        {
            // If any output has no group or the all-documents group, this check is skipped and
            // returns false. Otherwise it is true when some output group appears in the dictionary
            // with an empty list; groups missing from the dictionary never count. Example: outputs
            // for groups G1 and G2 with G1 mapped to an empty list gives true.
            bool someParametersHaveNoOutputs = Parameters.Any(param => param.OutputColumns.Any(o => o.Group == null || o.Group == DocumentGroup.AllDocumentsGroup));
            return !someParametersHaveNoOutputs && Parameters.Any(param => param.OutputColumns.Any(o => outputDocumentGroupsDocuments.ContainsKey(o.Group) && !outputDocumentGroupsDocuments[o.Group].Any()));
        }

        private bool SomeParametersHaveInput()
        {
            return Parameters.Any(p => p.InputColumn?.FirstCell != null);
        }

        private bool SomeParametersHaveOutput()
        {
            // True when at least one parameter has an output whose first cell is set.
            return Parameters.Any(p => p.OutputColumns.Count != 0 && p.OutputColumns.Any(o => o.FirstCell != null));
        }

        private bool UnequalNumberOfOutputs()
        {
            // True when the parameters do not all have the same number of outputs, e.g. counts 2,
            // 2 and 3 form two groups.
            return Parameters.GroupBy(p => p.OutputColumns.Count).Count() > 1;
        }

        private bool SomeInputsOverlapOutputs()
        {
            // Compares each parameter's input first cell with the first cell of every output of
            // every parameter, its own included, by address string.
            return Parameters.Any(param =>
                Parameters.Any(p2 =>
                    p2.OutputColumns.Any(o =>
                        o.FirstCell != null && o.FirstCell.Address == param.InputColumn.FirstCell.Address)));
        }

        private bool SomeOutputsAreDuplicate()
        {
            return CellLocationsContainDuplicates(GetAllOutputs().Select(output => output.FirstCell));
        }

        private bool SomeInputsAreDuplicate()
        {
            return CellLocationsContainDuplicates(Parameters.Select(param => param.InputColumn.FirstCell));
        }
        
        private bool CellLocationsContainDuplicates(IEnumerable<CellLocation> locations)
        {
            // Groups by address and ignores groups whose address is null or empty, where the
            // address test comes first so IsNoOutput is not called for them, and groups holding a
            // no-output cell. DefaultIfEmpty(0) keeps Max from throwing when nothing is left.
            // Example: A2, A2, B2 gives counts 2 and 1, so the result is true.
            int mostNumberOfSameCells = locations.GroupBy(location => location?.Address)
                .Where(group => !string.IsNullOrEmpty(group.Key) && !group.Any(cell => cell.IsNoOutput()))
                .Select(group => group.Count())
                .DefaultIfEmpty(0)
                .Max();
            return mostNumberOfSameCells > 1;
        }

        private bool EachInputHasAtleastOneOutput()
        {
            return !Parameters.Any(p => CountNoOutputCells(p) == p.OutputColumns.Count);
        }

        private int CountNoOutputCells(MatchParameter matchParameter)
        {
            // Counts outputs whose first cell is marked as no output; this calls IsNoOutput even
            // when FirstCell is null.
            return matchParameter.OutputColumns.Count(o => o.FirstCell.IsNoOutput());
        }

        private bool SomeGroupsWithoutOutputValues()
        {
            // Groups outputs by document group, a null group forming its own group, and is true
            // when every output in some group has no address. Example: two outputs for G1, both
            // with empty addresses, make this true.
            return GetAllOutputs().GroupBy(o => o.Group)
                .Any(group => !group.Any(output => !string.IsNullOrEmpty(output.FirstCell?.Address)));
        }

        private IEnumerable<OutputColumn> GetAllOutputs()
        {
            return Parameters.SelectMany(param => param.OutputColumns);
        }

        public void PresetOutputsWhenAtLeastOneEmpty(IWorksheetReader worksheetReader)
        {
            if (worksheetReader == null)
            {
                throw new ArgumentNullException(nameof(worksheetReader));
            }

            // Equal output counts are required so that indexing every parameter by the first
            // parameter's output indexes below stays in range.
            if (!Parameters.Any() || !AllParametersHaveInput() || UnequalNumberOfOutputs())
            {
                return;
            }

            HashSet<int> columnsToPreset = new HashSet<int>();
            // Collects each output index at which at least one parameter has no first cell; every
            // parameter's output at that index is placed again below.
            for (int outputIndex = 0; outputIndex < Parameters[0].OutputColumns.Count; outputIndex++)
            {
                foreach (MatchParameter parameter in Parameters)
                {
                    if (parameter.OutputColumns[outputIndex].FirstCell == null)
                    {
                        columnsToPreset.Add(outputIndex);
                    }
                }
            }

            if (columnsToPreset.Count == 0)
            {
                return;
            }

            // Takes the input column that sorts last as a string and starts the search one column
            // to its right.
            string beyondRightMostInput = Parameters.Select(p => p.InputColumn.FirstCell.Column).OrderBy(c => c).Last();
            // One column for every output of every parameter, e.g. 2 parameters with 3 outputs
            // each need 6 columns.
            int presetWidth = Parameters.First().OutputColumns.Count * Parameters.Count;

            int firstInputRow = Parameters.Select(p => p.InputColumn.FirstCell.Row).Min();
            int lastInputRow = Parameters.Select(p => p.InputColumn.FirstCell.Row).Max();
            int startFromEmptyRow = HeadersIncluded ? 1 : 0;
            // With headers, the checked range starts one row below the first input row; when all
            // inputs start on the same row the bottom is moved down by the same row so the range
            // still covers one row. Example: inputs starting at C2 with headers give D3:I3 for
            // width 6.
            int extraRowOffset = firstInputRow == lastInputRow ? startFromEmptyRow : 0;
            CellLocation topLeftCorner =
                new CellLocation(beyondRightMostInput, firstInputRow + startFromEmptyRow).ShiftRight(1);
            CellLocation bottomRightCorner =
                new CellLocation(topLeftCorner.Column, lastInputRow + extraRowOffset).ShiftRight(presetWidth - 1);
            // Slides the whole range right one column at a time until the reader reports it empty
            // on the active sheet.
            while (!worksheetReader.RangeIsEmptyOnActiveSheet(topLeftCorner, bottomRightCorner))
            {
                topLeftCorner = topLeftCorner.ShiftRight(1);
                bottomRightCorner = bottomRightCorner.ShiftRight(1);
            }

            CellLocation outputLocation =
                new CellLocation(topLeftCorner.Column, topLeftCorner.Row - startFromEmptyRow);
            foreach (int columnIndex in columnsToPreset)
            {
                foreach (MatchParameter parameter in Parameters)
                {
                    // Skips any column already used by some output's first cell; since each
                    // assignment takes the current column, the next parameter is pushed to the
                    // next free one.
                    while (Parameters.Any(p =>
                        p.OutputColumns.Any(o => o?.FirstCell?.Column == outputLocation.Column)))
                    {
                        outputLocation = outputLocation.ShiftRight(1);
                    }

                    parameter.OutputColumns[columnIndex].FirstCell = outputLocation;
                }
            }

            RequestRootXMLRefresh();
        }

        public string GetSelectedCellRangeAsString()
        {
            // Returns null unless every parameter has a valid input first cell; LastCell is not
            // checked.
            if (!Parameters.Any() || Parameters.Any(p => p.InputColumn?.FirstCell?.IsValid() != true))
            {
                return null;
            }
            
            // Produces one first:last range per parameter, joined by commas, e.g. A2:A10,C2:C10.
            return string.Join(",",
                Parameters.Select(
                    parameter =>
                        $"{parameter.InputColumn.FirstCell.GetAddress()}:{parameter.InputColumn.LastCell.GetAddress()}"));
        }
        
        public void RemoveOutputsWithNonExistingGroup<TDocument>(Dictionary<DocumentGroup, List<TDocument>> documentsGroupedByDocumentGroup)
        {
            // Only the first parameter's output groups are checked. When the dictionary is null,
            // nothing is removed.
            var templateDocumentGroups = Parameters.FirstOrDefault()?.OutputColumns.Select(k => k.Group).ToList();
            
            var documentStorageDocumentGroups = documentsGroupedByDocumentGroup?.Select(k => k.Key);
            // Removals pass false to RemoveOutputFolder so that one refresh is requested at the
            // end; outputs with a null group are skipped there because a null folder is a no-op.
            if (templateDocumentGroups != null && templateDocumentGroups.Any() && documentStorageDocumentGroups != null)
            {
                var documentGroupsForDeletion = templateDocumentGroups
                    .Where(k => !documentStorageDocumentGroups.Contains(k)).ToList();
                
                foreach (var documentGroupsForDeletionItem in documentGroupsForDeletion)
                {
                    RemoveOutputFolder(documentGroupsForDeletionItem, false);
                }
                RequestRootXMLRefresh();
            }
        }

        public IEnumerable<OutputColumn> GetOutputsForDocumentGroup(DocumentGroup documentGroup)
        {
            List<OutputColumn> outputs = new List<OutputColumn>();
            // Matches groups with the == operator and returns a new list, so the caller can change
            // it without touching the parameters.
            foreach (MatchParameter parameter in parameters)
            {
                outputs.AddRange(parameter.OutputColumns.Where(o => o.Group == documentGroup).ToList());
            }

            return outputs;
        }

        public bool DocumentGroupIsInMatchTemplate(DocumentGroup documentGroup)
        {
            return Parameters.Any(p => p.OutputColumns.Any(o => o.Group == documentGroup));
        }
        
        public override XElement ToXML()
        {
            // Only the template's own attributes are written here; HeadersIncluded is always
            // present, while empty or null text values are left out.
            XElement templateElement = new XElement(XMLName);
            templateElement.SetAttributeValue(XMLAttributeHeadersIncluded, HeadersIncluded);

            if (!string.IsNullOrEmpty(Id))
            {
                templateElement.SetAttributeValue(XMLAttributeId, Id);
            }

            if (!string.IsNullOrEmpty(Type))
            {
                templateElement.SetAttributeValue(XMLAttributeType, Type);
            }

            if (!string.IsNullOrEmpty(ForSheet))
            {
                templateElement.SetAttributeValue(XMLAttributeForSheet, ForSheet);
            }

            if (!string.IsNullOrEmpty(Name))
            {
                templateElement.SetAttributeValue(XMLAttributeName, Name);
            }

            if (!string.IsNullOrEmpty(Description))
            {
                templateElement.SetAttributeValue(XMLAttributeDescription, Description);
            }

            // A zero value is replaced by the current time, so a new template gets its creation
            // time on its first save. Stored ticks are written as they are.
            if (CreatedOnTicks == 0)
            {
                // This changes the template as a side effect, so later saves write the same time.
                CreatedOnTicks = DateTime.UtcNow.Ticks;
            }

            templateElement.SetAttributeValue(XMLAttributeCreatedOn, CreatedOnTicks.ToString());

            // Values outside 1 to 3 are not written, so FromXML then works out the step from the
            // parameters instead.
            if (CurrentStep >= 1 && CurrentStep <= 3)
            {
                templateElement.SetAttributeValue(XMLAttributeCurrentStep, CurrentStep.ToString());
            }
            
            return templateElement;
        }

        public static MatchTemplate FromXML(Serializable parent, XElement templateElement,
            IEnumerable<DocumentGroup> documentGroups)
        {
            // Child elements are looked up by name in the given namespace; a missing one is passed
            // on to the matching FromXML call.
            XElement matchParameterElement =
                XmlSerializationHelpers.GetElementByName(templateElement, MatchParameter.GroupXMLName, "http://ixdelia");
            XElement settingGroup = XmlSerializationHelpers.GetElementByName(templateElement, "settings", "http://ixdelia");
            XElement templateSheetElement =
                XmlSerializationHelpers.GetElementByName(templateElement, TemplateSheet.XMLName, "http://ixdelia");
            // The stored guid is handed to the constructor, so the rebuilt template keeps its
            // identity.
            string guid = templateElement?.Attribute("guid")?.Value;
            MatchTemplate documentMatchTemplate = new MatchTemplate(parent, guid)
            {
                Id = templateElement?.Attribute(XMLAttributeId)?.Value,
                Type = templateElement?.Attribute(XMLAttributeType)?.Value,
                Name = templateElement?.Attribute(XMLAttributeName)?.Value,
                Description = templateElement?.Attribute(XMLAttributeDescription)?.Value,
                ForSheet = templateElement?.Attribute(XMLAttributeForSheet)?.Value
            };
            if (long.TryParse(templateElement?.Attribute(XMLAttributeCreatedOn)?.Value, out long createdOnTicks))
            {
                documentMatchTemplate.CreatedOnTicks = createdOnTicks;
            }
            else
            {
                // A missing or unparsable value becomes 0, which the next ToXML replaces with the
                // current time.
                documentMatchTemplate.CreatedOnTicks = 0;
            }

            // If the attribute is missing or not a boolean, HeadersIncluded stays false until the
            // fallback below.
            if (bool.TryParse(templateElement?.Attribute(XMLAttributeHeadersIncluded)?.Value, out bool headersIncluded)
            )
            {
                documentMatchTemplate.HeadersIncluded = headersIncluded;
            }

            documentMatchTemplate.Parameters =
                MatchParameter.FromXMLGroup(documentMatchTemplate, matchParameterElement, documentGroups);
            // A template without parameters is detached from serialization and null is returned,
            // so callers must handle a null result.
            if (!documentMatchTemplate.Parameters.Any())
            {
                documentMatchTemplate.RemoveFromSerialization();
                return null;
            }

            // Fallback: set headers included when any parameter input column has a header row.
            if (!documentMatchTemplate.HeadersIncluded)
            {
                documentMatchTemplate.HeadersIncluded = documentMatchTemplate.Parameters.Any(i =>
                    i.InputColumn?.FirstRowIsHeader == true);
            }

            documentMatchTemplate.Settings = Setting.FromXMLGroup(documentMatchTemplate, settingGroup);
            documentMatchTemplate.TemplateSheet = TemplateSheet.FromXML(documentMatchTemplate, templateSheetElement);
            // A stored integer is used as it is, even outside 1 to 3; only a missing or
            // non-numeric value triggers the calculation.
            if (int.TryParse(templateElement?.Attribute(XMLAttributeCurrentStep)?.Value, out int currentStep))
            {
                documentMatchTemplate.CurrentStep = currentStep;
            }
            else
            {
                documentMatchTemplate.CurrentStep = CalculateCurrentStep(documentMatchTemplate);
            }

            return documentMatchTemplate;
        }

        private static int CalculateCurrentStep(MatchTemplate template)
        {
            // Step 1 when there are no parameters or any input first cell is missing or invalid;
            // step 2 when all inputs are valid but some parameter has no outputs; otherwise step
            // 3. Example: two parameters with valid inputs, one without outputs, give step 2.
            int step = 1;
            if (!template.Parameters.Any() || !template.Parameters.All(p => p.InputColumn?.FirstCell?.IsValid() == true))
            {
                step = 1;
            }
            else
            {
                if (template.Parameters.All(p => p.InputColumn.FirstCell.IsValid()))
                {
                    if (!template.Parameters.All(p => p.OutputColumns.Count > 0))
                    {
                        step = 2;
                        return step;
                    }
                }

                if (template.Parameters.All(param => param.OutputColumns.Count > 0))
                {
                    if (template.Parameters.All(param => param.InputColumn.FirstCell.IsValid()))
                    {
                        step = 3;
                    }
                }
            }

            return step;
        }
    }
}
