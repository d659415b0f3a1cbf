/*
 * Starts a connection for a settings tab. When both address and port are valid, Apply raises
 * ConnectionStartedEvent through the host's event handler; otherwise it sends the presenter error
 * texts, a device reset and a failure notification. ApplyCurrentSettings first reads the tab's
 * settings from its presenter and passes that presenter on as Apply's reply target.
 */
using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConnectionSettings.Application;

public interface IApplyConnectionSettingsService
{
    Task Apply(
        Guid componentUId,
        SettingsData ipAddress,
        SettingsData port,
        string login,
        string password,
        IReplyAgent<IEditorPresenterMessage> presenter);

    Task ApplyCurrentSettings(Guid componentUId, IReplyAgent<IPresenterManagerMessage> presenterManager);
}

/// <summary>
/// Asks the host to connect with valid settings. Invalid ones are marked on the presenter, which
/// returns to the disconnected state and shows why the connection can't be made.
/// </summary>
internal sealed class ApplyConnectionSettingsService(IEventHandler eventHandler) : IApplyConnectionSettingsService
{
    public async Task Apply(
        Guid componentUId,
        SettingsData ipAddress,
        SettingsData port,
        string login,
        string password,
        IReplyAgent<IEditorPresenterMessage> presenter)
    {
        // Login and password are not checked here; only the address and port flags decide.
        if (ipAddress.IsValid && port.IsValid)
        {
            await eventHandler.Send(new ConnectionStartedEvent
            {
                SenderPluginUrn = Urn.FromNss(Constants.PluginName),
                IpAddress = ipAddress.Value,
                Port = port.Value,
                Login = login,
                Password = password
            });
            return;
        }

        // A valid field's error stays null.
        var ipAddressError = ipAddress.IsValid ? null : Resources.InvalidIpAddress;
        var portError = port.IsValid ? null : Resources.InvalidPort;
        await presenter.Send(new UpdateConnectionSettingsErrors(ipAddressError, portError));
        await presenter.Send(new ResetDeviceInformation());
        // OfType<string> drops the null errors, so with only the port invalid the notification
        // text is the port error alone, with no leading space.
        await presenter.Send(ShowNotification.AsFailure(
            Resources.ConnectionCannotBeEstablished,
            string.Join(" ", new[] { ipAddressError, portError }.OfType<string>())));
    }

    /// <summary>
    /// The host's apply command: connects with the presenter's current settings unless it is
    /// already connecting or connected.
    /// </summary>
    public async Task ApplyCurrentSettings(Guid componentUId, IReplyAgent<IPresenterManagerMessage> presenterManager)
    {
        var presenter = await presenterManager.GetPresenter(componentUId);
        var settings = await presenter.Ask<GetCurrentSettingsResult>(new GetCurrentSettings());
        // A repeated apply while Pending or Connected returns without sending anything, so no
        // second ConnectionStartedEvent is raised.
        if (settings.ConnectionStatus is ConnectionStatus.Pending or ConnectionStatus.Connected)
            return;

        await Apply(componentUId, settings.IpAddress, settings.Port, settings.Login, settings.Password, settings.Presenter);
    }
}
