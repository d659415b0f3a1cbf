/*
 * Routes the host's device events to the tab they concern: the event's login, password, address
 * and port find the presenter, which then receives a fixed series of messages for that kind of
 * event.
 */
using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.Messages.Events;

namespace ConnectionSettings.Application;

/// <summary>
/// Shows the host's device events on the tab whose settings they answer; an event that matches
/// no tab changes nothing.
/// </summary>
internal sealed class UpdateDeviceInformationService : BaseReplyAgent<object>
{
    private readonly IReplyAgent<IPresenterManagerMessage> _presenterManager;

    public UpdateDeviceInformationService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IReplyAgent<IPresenterManagerMessage> presenterManager) : base(errorHandler, null, logAgent)
    {
        _presenterManager = presenterManager;
        RegisterHandler<DeviceConnectedEvent>(Handle);
        RegisterHandler<DeviceDisconnectedEvent>(Handle);
        // Both failure events bind to the DeviceFailureEvent handler, which resets the device
        // panel, sets ConnectionError and shows the event's error text.
        RegisterHandler<StartPollingFailedEvent>(Handle);
        RegisterHandler<DeviceConnectionLostEvent>(Handle);
    }

    private Task Handle(DeviceConnectedEvent ev) =>
        Update(ev,
            new UpdateDeviceIpAddress(ev.DeviceIpAddress),
            new UpdateDeviceInformation(ev.DeviceName, ev.DeviceModel, ev.DeviceModification, ev.DeviceVersion),
            new UpdateConnectionStatus(ev.IsAutorunMode, ConnectionStatus.Connected, ev.IsApplicationRunning),
            ShowNotification.AsSuccess());

    /// <summary>
    /// A disconnect only clears the device information; it sends no status update.
    /// </summary>
    private Task Handle(DeviceDisconnectedEvent ev) =>
        Update(ev, new ResetDeviceInformation());

    private Task Handle(DeviceFailureEvent ev) =>
        Update(ev,
            new ResetDeviceInformation(),
            new UpdateConnectionStatus(false, ConnectionStatus.ConnectionError, null),
            ShowNotification.AsFailure(Resources.ConnectionCannotBeEstablished, ev.ErrorMessage));

    /// <summary>
    /// Messages are awaited one by one, so the presenter gets them in the given order; for a
    /// connect, the device address comes before the details, the status and the success notice.
    /// </summary>
    private async Task Update(DeviceConnectionEvent ev, params IEditorPresenterMessage[] messages)
    {
        var presenter = await _presenterManager.Ask<IReplyAgent<IEditorPresenterMessage>?>(
            new GetPresentersByConnectionSettings(ev.Login, ev.Password, ev.IpAddress, ev.Port));
        // When no presenter holds exactly these four settings, the event is dropped.
        if (presenter is null)
            return;

        foreach (var message in messages)
            await presenter.Send(message);
    }
}
