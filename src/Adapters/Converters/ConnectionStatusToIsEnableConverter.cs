using ConnectionSettings.Application;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>The settings can be edited only while no connection is made or being made.</summary>
public sealed class ConnectionStatusToIsEnableConverter : StatusConverter<ConnectionStatus>
{
    protected override object Convert(ConnectionStatus status, string? parameter) =>
        status is ConnectionStatus.NotConnected or ConnectionStatus.ConnectionError;
}
