/*
 * Exposes the current user settings as a single object.
 */
namespace BelroNia.UserSettings;

public interface IUserSettingService
{
    UserSetting Value { get; }
}
