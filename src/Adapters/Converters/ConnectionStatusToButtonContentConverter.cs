/*
 * Picks the connect button's label from the connection status: only Connected shows Disconnect,
 * while NotConnected, Pending and ConnectionError all show Connect.
 */
using ConnectionSettings.Application;
using ConnectionSettings.Infrastructure.Properties;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>The connect button disconnects while connected.</summary>
public sealed class ConnectionStatusToButtonContentConverter : StatusConverter<ConnectionStatus>
{
    protected override object Convert(ConnectionStatus status, string? parameter) =>
        status == ConnectionStatus.Connected ? Resources.Disconnect : Resources.Connect;
}
