/*
 * Provides paired Mapster mappings between typed Setting values (bool, string, nullable int and
 * nullable DateTime) and the single SettingDao record, which holds a type tag, a name and the
 * value. Each forward method writes the SettingType that matches its generic type. Each reverse
 * method reads the record back into a newly constructed Setting of that type. No method checks the
 * Type tag, so the caller must choose the reverse config that matches the stored type. Each call
 * rebuilds the rule with NewConfig and returns the configuration the rule lives in.
 */
using System;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models;
using QualeZo.Models;
using Mapster;

namespace QualeZo.Mapping;

public static class SettingDaoMapster
{
    /// <summary>
    /// Bool values are written in lower case, so true is stored as "true", whereas ToString alone
    /// would give "True".
    /// </summary>
    public static TypeAdapterConfig GetBooleanSettingMappingConfig()
    {
        return TypeAdapterConfig<Setting<bool>, SettingDao>
            .NewConfig()
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.Type, source => SettingType.Boolean)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value.ToString().ToLower())
            .MapToConstructor(true)
            .Config;
    }

    /// <summary>
    /// bool.Parse ignores case and surrounding whitespace, so both "true" and " True " read back as
    /// true. Any other text, such as "1", throws FormatException, and a null value throws
    /// ArgumentNullException.
    /// </summary>
    public static TypeAdapterConfig GetBooleanSettingReverseMappingConfig()
    {
        return TypeAdapterConfig<SettingDao, Setting<bool>>
            .NewConfig()
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => bool.Parse(source.Value))
            .ConstructUsing(_ => new Setting<bool>())
            .Config;
    }

    public static TypeAdapterConfig GetStringSettingMappingConfig()
    {
        return TypeAdapterConfig<Setting<string>, SettingDao>
            .NewConfig()
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.Type, source => SettingType.String)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .MapToConstructor(true)
            .Config;
    }

    public static TypeAdapterConfig GetStringSettingReverseMappingConfig()
    {
        // Strings pass through unchanged in both directions, so an empty or null value is stored
        // and read back exactly as it was.
        return TypeAdapterConfig<SettingDao, Setting<string>>
            .NewConfig()
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .ConstructUsing(_ => new Setting<string>())
            .Config;
    }

    public static TypeAdapterConfig GetIntSettingMappingConfig()
    {
        // Value here comes from a nullable int. No format is given, so Mapster's own type
        // conversion produces the value stored on the DAO.
        return TypeAdapterConfig<Setting<int?>, SettingDao>
            .NewConfig()
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.Type, source => SettingType.Int)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .MapToConstructor(true)
            .Config;
    }

    public static TypeAdapterConfig GetIntSettingReverseMappingConfig()
    {
        return TypeAdapterConfig<SettingDao, Setting<int?>>
            .NewConfig()
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .ConstructUsing(_ => new Setting<int?>())
            .Config;
    }
    
     public static TypeAdapterConfig GetDateTimeSettingMappingConfig()
    {
        return TypeAdapterConfig<Setting<DateTime?>, SettingDao>
            .NewConfig()
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.Type, source => SettingType.DateTime)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .MapToConstructor(true)
            .Config;
    }

    /// <summary>
    /// As in the other reverse maps, ConstructUsing creates a Setting with its parameterless
    /// constructor and then sets Guid, Name and Value on it. The forward maps instead build the DAO
    /// through its constructor.
    /// </summary>
    public static TypeAdapterConfig GetDateTimeSettingReverseMappingConfig()
    {
        return TypeAdapterConfig<SettingDao, Setting<DateTime?>>
            .NewConfig()
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.Name, source => source.Name)
            .Map(destination => destination.Value, source => source.Value)
            .ConstructUsing(_ => new Setting<DateTime?>())
            .Config;
    }
}
