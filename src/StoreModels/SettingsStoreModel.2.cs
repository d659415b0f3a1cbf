/*
 * Four string connection settings written to and read from JSON; each starts empty, as in newly
 * created files.
 */
namespace ConnectionSettings.Infrastructure.StoreModels
{
    public sealed class SettingsStoreModel
    {
        public string Login { get; init; } = string.Empty;
        public string Password { get; init; } = string.Empty;
        public string IpAddress { get; init; } = string.Empty;
        public string Port { get; init; } = string.Empty;
    }
}
