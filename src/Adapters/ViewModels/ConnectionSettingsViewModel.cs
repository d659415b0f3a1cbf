/*
 * What one connection-settings tab shows: the entered login, password, address and port with
 * their error texts, and the connected device's information and status.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using ConnectionSettings.Application;
using ConnectionSettings.Infrastructure.Properties;

namespace ConnectionSettings.Infrastructure.Adapters.ViewModels;

public sealed partial class ConnectionSettingsViewModel : ObservableObject
{
    [ObservableProperty] private string _login = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _ipAddress = string.Empty;
    [ObservableProperty] private string _port = string.Empty;
    [ObservableProperty] private string? _loginErrorMessage;
    [ObservableProperty] private string? _passwordErrorMessage;
    [ObservableProperty] private string? _ipAddressErrorMessage;
    [ObservableProperty] private string? _portErrorMessage;
    [ObservableProperty] private ConnectionStatus _connectionStatus = ConnectionStatus.NotConnected;
    [ObservableProperty] private string _connectedDeviceIpAddress = Constants.UnsetDeviceInformation;
    [ObservableProperty] private string _connectedDeviceName = Constants.UnsetDeviceInformation;
    [ObservableProperty] private string _connectedDeviceModel = Constants.UnsetDeviceInformation;
    [ObservableProperty] private string _connectedDeviceModification = Constants.UnsetDeviceInformation;
    [ObservableProperty] private string _connectedDeviceFirmwareVersion = Constants.UnsetDeviceInformation;
    [ObservableProperty] private ApplicationStatus _applicationStatus = ApplicationStatus.Default;
    [ObservableProperty] private bool _autoRun;
    [ObservableProperty] private bool _isAutoRunEnabled;

    /// <summary>
    /// The address must be four dot-separated numbers from 0 to 255, and the port a whole number
    /// from 1 to 65535.
    /// </summary>
    public void Validate()
    {
        var parts = IpAddress.Split('.');
        IpAddressErrorMessage = parts.Length == 4 && parts.All(part =>
            byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out _))
            ? null
            : Resources.InvalidIpAddress;
        PortErrorMessage = ushort.TryParse(Port, NumberStyles.None, CultureInfo.InvariantCulture, out var port) && port > 0
            ? null
            : Resources.InvalidPort;
    }

    /// <summary>Over the values that are saved, so a tab is modified while they differ from the saved ones.</summary>
    public override int GetHashCode() => HashCode.Combine(IpAddress, Port);
}
