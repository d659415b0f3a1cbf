using ConnectionSettings.Application;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>Whether the status shows as the style class that the parameter names; NotConnected and Pending show as Default.</summary>
public sealed class ConnectionStatusToStyleClassConverter : StatusConverter<ConnectionStatus>
{
    protected override object Convert(ConnectionStatus status, string? parameter) =>
        parameter == status switch
        {
            ConnectionStatus.Connected => nameof(ConnectionStatus.Connected),
            ConnectionStatus.ConnectionError => nameof(ConnectionStatus.ConnectionError),
            _ => "Default"
        };
}
