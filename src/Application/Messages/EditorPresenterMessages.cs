/*
 * Messages that the services send to a tab's presenter agent, all sharing IEditorPresenterMessage;
 * GetCurrentSettings is the one that is asked for an answer, a GetCurrentSettingsResult.
 */
using AgentModel.Contract;

namespace ConnectionSettings.Application.Messages;

public interface IEditorPresenterMessage;

public sealed record MarkAsSaved : IEditorPresenterMessage;

public sealed record UpdateDeviceInformation(
    string DeviceName,
    string DeviceModel,
    string DeviceModification,
    string DeviceVersion) : IEditorPresenterMessage;

/// <summary>
/// IsApplicationRunning is null where nothing is known about the application, as in the status that
/// the connection-failure handler sends.
/// </summary>
public sealed record UpdateConnectionStatus(
    bool IsAutorunMode,
    ConnectionStatus ConnectionStatus,
    bool? IsApplicationRunning) : IEditorPresenterMessage;

public sealed record ResetDeviceInformation : IEditorPresenterMessage;

public sealed record ShowNotification(bool IsFailure, string ErrorTitle, string ErrorMessage) : IEditorPresenterMessage
{
    /// <summary>
    /// A success notification carries empty title and message texts; only IsFailure tells it apart
    /// from a failure.
    /// </summary>
    public static ShowNotification AsSuccess() => new(false, string.Empty, string.Empty);

    public static ShowNotification AsFailure(string errorTitle, string errorMessage) => new(true, errorTitle, errorMessage);
}

public sealed record UpdateConnectionSettings(string IpAddress, string Port) : IEditorPresenterMessage;

/// <summary>A null message leaves that field's current error as it is.</summary>
public sealed record UpdateConnectionSettingsErrors(
    string? IpAddressErrorMessage,
    string? PortErrorMessage,
    string? LoginErrorMessage = null,
    string? PasswordErrorMessage = null) : IEditorPresenterMessage;

public sealed record UpdateDeviceIpAddress(string DeviceIpAddress) : IEditorPresenterMessage;

public sealed record GetCurrentSettings : IEditorPresenterMessage;

/// <summary>
/// Presenter is included so that a caller holding only the result can reply to the same presenter,
/// as ApplyCurrentSettings does when it hands it to Apply.
/// </summary>
public sealed record GetCurrentSettingsResult(
    string Login,
    string Password,
    SettingsData IpAddress,
    SettingsData Port,
    ConnectionStatus ConnectionStatus,
    IReplyAgent<IEditorPresenterMessage> Presenter);
