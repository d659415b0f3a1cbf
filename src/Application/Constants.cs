namespace ConnectionSettings.Application;

public static class Constants
{
    public const string PluginName = "ConnectionSettings";

    /// <summary>Shown in the device panel for every value that no connected device has given.</summary>
    public const string UnsetDeviceInformation = "-";
}
