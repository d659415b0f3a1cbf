/*
 * Maps each connection status to one of four images set on the converter; NotConnected, and any
 * other value not listed, falls to DefaultImageSource.
 */
using Avalonia.Media;
using ConnectionSettings.Application;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>The device picture for each connection status.</summary>
public sealed class ConnectionStatusToImageConverter : StatusConverter<ConnectionStatus>
{
    public IImage? DefaultImageSource { get; set; }
    public IImage? ConnectionStartedImageSource { get; set; }
    public IImage? ConnectedDeviceImageSource { get; set; }
    public IImage? ConnectionFailedImageSource { get; set; }

    /// <summary>
    /// An image property left unset gives null, so the control shows no picture for that status;
    /// for example, Pending with ConnectionStartedImageSource unset yields null.
    /// </summary>
    protected override object? Convert(ConnectionStatus status, string? parameter) =>
        status switch
        {
            ConnectionStatus.Pending => ConnectionStartedImageSource,
            ConnectionStatus.Connected => ConnectedDeviceImageSource,
            ConnectionStatus.ConnectionError => ConnectionFailedImageSource,
            _ => DefaultImageSource
        };
}
