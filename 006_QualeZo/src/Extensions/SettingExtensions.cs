/*
 * Converts between typed Setting<T> models and the SettingDao storage form, with a separate
 * Mapster configuration for each supported value type. MapToDao picks the configuration from T,
 * and MapToSetting picks the reverse configuration from the DAO's SettingType. Only bool, string,
 * int? and DateTime? are supported, and any other type or SettingType throws ArgumentException.
 */
using System;
using IxdeLia.Domain.Models;
using QualeZo.Mapping;
using Mapster;
using IxdeLia.Domain.Enums;

namespace QualeZo.Extensions;
public static class SettingExtensions
{
    public static SettingDao MapToDao<T>(this Models.Setting<T> setting)
    {
        SettingDao settingDao;

        if (typeof(T) == typeof(bool))
        {
            settingDao = setting.Adapt<SettingDao>(SettingDaoMapster.GetBooleanSettingMappingConfig());
        }
        else if (typeof(T) == typeof(string))
        {
            settingDao = setting.Adapt<SettingDao>(SettingDaoMapster.GetStringSettingMappingConfig());
        }
        else if (typeof(T) == typeof(int?))
        {
            settingDao = setting.Adapt<SettingDao>(SettingDaoMapster.GetIntSettingMappingConfig());
        }
        else if (typeof(T) == typeof(DateTime?))
        {
            settingDao = setting.Adapt<SettingDao>(SettingDaoMapster.GetDateTimeSettingMappingConfig());
        }
        else
        {
            throw new ArgumentException(nameof(setting));
        }

        return settingDao;
    }

    public static Models.Setting MapToSetting(this SettingDao settingDao)
    {
        // The result is one of the four Setting<T> types, returned through the non-generic Setting
        // type, so callers must cast to get the value.
        Models.Setting setting;

        if (settingDao.Type == SettingType.Boolean)
        {
            setting = settingDao.Adapt<Models.Setting<bool>>(SettingDaoMapster.GetBooleanSettingReverseMappingConfig());
        }
        else if (settingDao.Type == SettingType.String)
        {
            setting = settingDao.Adapt<Models.Setting<string>>(SettingDaoMapster.GetStringSettingReverseMappingConfig());
        }
        else if (settingDao.Type == SettingType.Int)
        {
            setting = settingDao.Adapt<Models.Setting<int?>>(SettingDaoMapster.GetIntSettingReverseMappingConfig());
        }
        else if (settingDao.Type == SettingType.DateTime)
        {
            setting = settingDao.Adapt<Models.Setting<DateTime?>>(SettingDaoMapster.GetDateTimeSettingReverseMappingConfig());
        }
        else
        {
            throw new ArgumentException(nameof(settingDao));
        }

        return setting;
    }
}
