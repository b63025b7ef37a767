/*
 * A named group of documents with a Guid; ToString shows the name, and a static group, given a new
 * Guid each run, stands for all documents.
 */
using System;

namespace QualeZo.Models
{
    public class DocumentGroup
    {
        public string Name { get; set; }
        
        public Guid Guid { get; set; }

        public DocumentGroup(Guid id, string name)
        {
            Guid = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        public static DocumentGroup AllDocumentsGroup { get; set;  } = new DocumentGroup(System.Guid.NewGuid(), "(All Documents)");
    }
}
