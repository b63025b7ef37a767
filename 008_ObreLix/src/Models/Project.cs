/*
 * Holds a project's id, name and timestamps together with the version service and document storage
 * it works through. Both services are fixed at construction, while the other values stay settable.
 */
using ObreLix.Interfaces;
using System;

namespace ObreLix.Models
{
    public class Project
    {
        public IDocumentStorage DocumentStorage { get; private set; }

        public IVersionService VersionService { get; private set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public Project(IVersionService versionService, IDocumentStorage documentStorage)
        {
            VersionService = versionService;
            DocumentStorage = documentStorage;
        }
    }
}
