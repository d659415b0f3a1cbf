/*
 * JSON shape of one component's settings; new files get empty strings.
 */
namespace ConnectionSettings.Infrastructure.StoreModels;

public sealed class SettingsStoreModel
{
    public string IpAddress { get; init; } = string.Empty;
    public string Port { get; init; } = string.Empty;
}
