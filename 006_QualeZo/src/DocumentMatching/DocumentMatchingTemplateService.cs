/*
 * Manages stored match templates, which are kept as elements in one XML file at a fixed location,
 * and writes template XML out to a download folder. Renaming and deleting each load the whole
 * file, find the template by its name attribute among the children of the root element, change it
 * and save the whole file back.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QualeZo.DocumentMatching;

public static class DocumentMatchingTemplateService
{
    /// <summary>
    /// Returns false with a message for an empty name or a name another template already uses. An
    /// unchanged name returns true without reading or writing the file.
    /// </summary>
    public static bool RenameTemplate(string newName, string currentName, string newDescription, out string message)
    {
        message = string.Empty;

        if (string.IsNullOrEmpty(newName))
        {
            message = "Invalid name entered.";
            return false;
        }

        if (newName == currentName)
        {
            return true;
        }

        var xmlDoc = XDocument.Load(DocumentMatchingConstants.TemplatesXMLLocation);
        if (xmlDoc == null)
        {
            throw new TemplatesXMLNotFoundException();
        }

        var root = xmlDoc.Elements().Elements();

        var exists = root.FirstOrDefault(e => e.Attribute(MatchTemplate.XMLAttributeName)?.Value == newName);

        if (exists != null)
        {
            message = "Another template with the name " + newName + " already exists.";
            return false;
        }

        var template = root.FirstOrDefault(e => e.Attribute(MatchTemplate.XMLAttributeName)?.Value == currentName);
        template.SetAttributeValue(MatchTemplate.XMLAttributeName, newName);

        // The description is written when the template has no description attribute yet, or when a
        // non-empty new description differs from the stored one; an empty new description never
        // clears an existing value.
        if (template.Attribute(MatchTemplate.XMLAttributeDescription) == null || (!string.IsNullOrEmpty(newDescription) && newDescription != template.Attribute(MatchTemplate.XMLAttributeDescription).Value))
        {
            template.SetAttributeValue(MatchTemplate.XMLAttributeDescription, newDescription);
        }

        xmlDoc.Save(DocumentMatchingConstants.TemplatesXMLLocation);

        return true;
    }

    public static void DeleteTemplate(string templateName)
    {
        var xmlDoc = XDocument.Load(DocumentMatchingConstants.TemplatesXMLLocation);
        var root = xmlDoc.Elements().Elements();

        // A name that matches no template leaves the document unchanged, but it is still saved.
        var template = root.FirstOrDefault(e => e.Attribute(MatchTemplate.XMLAttributeName)?.Value == templateName);

        template?.Remove();

        xmlDoc.Save(DocumentMatchingConstants.TemplatesXMLLocation);
    }

    public static string DownloadTemplate(string templateName, string matchTemplateXML)
    {
        if (!Directory.Exists(DocumentMatchingConstants.TemplatesDownloadFolder))
        {
            Directory.CreateDirectory(DocumentMatchingConstants.TemplatesDownloadFolder);
        }

        // The path is built by plain concatenation, so the folder value needs a trailing directory
        // separator for the file to land inside it. File.WriteAllText replaces any existing file
        // of that name.
        var fullPath = DocumentMatchingConstants.TemplatesDownloadFolder + templateName + ".xml";
        File.WriteAllText(fullPath, matchTemplateXML);

        return fullPath;
    }
}
