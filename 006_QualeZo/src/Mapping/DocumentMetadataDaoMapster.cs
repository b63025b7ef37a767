/*
 * Defines the one-way Mapster mapping from a domain Document to the stored DocumentMetadataDao
 * record and exposes the configuration that holds it. The static field builds the map once, when
 * the class is first used. During mapping, GetRetention filters the retention value.
 * GetMappingConfig returns the configuration the map was added to.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Documents;
using QualeZo.Models;
using QualeZo.Models.Documents;
using Mapster;

namespace QualeZo.Mapping;

public static class DocumentMetadataDaoMapster
{
    /// <summary>
    /// The file fields are renamed here: FileName becomes Name, FilePath becomes Path, and
    /// RelativeFilePath becomes RelativePath. MapToConstructor makes Mapster build the record
    /// through its constructor rather than by setting properties.
    /// </summary>
    private static readonly TypeAdapterSetter<Document, DocumentMetadataDao> adapter = TypeAdapterConfig<Document, DocumentMetadataDao>
        .NewConfig()
        .Map(destination => destination.Id, source => source.Guid)
        .Map(destination => destination.Password, source => source.Password)
        .Map(destination => destination.Compressed, source => source.Compressed)
        .Map(destination => destination.Name, source => source.FileName)
        .Map(destination => destination.Path, source => source.FilePath)
        .Map(destination => destination.RelativePath, source => source.RelativeFilePath)
        .Map(destination => destination.ImportedAt, source => source.ImportedAt)
        .Map(destination => destination.ImportedBy, source => source.ImportedBy)
        .Map(destination => destination.StorageType, source => source.StorageType)
        .Map(destination => destination.StorageLocations, source => source.StorageLocations)
        .Map(destination => destination.Checksum, source => source.Checksum)
        .Map(destination => destination.ModifiedBy, source => source.ModifiedBy)
        .Map(destination => destination.Retention, source => GetRetention(source))
        .MapToConstructor(true);

    /// <summary>
    /// Returns null both when no retention is set and when its type is NotSet. A stored record
    /// therefore never holds NotSet.
    /// </summary>
    private static Retention? GetRetention(Document d)
    {
        // The null check must come first, because reading Type on a missing retention would throw.
        if (d.Retention == null || d.Retention.Type == RetentionType.NotSet)
        {
            return null;
        }

        return d.Retention;
    }

    public static TypeAdapterConfig GetMappingConfig()
    {
        return adapter.Config;
    }
}
