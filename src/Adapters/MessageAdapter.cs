/*
 * Routes the host editor's commands and the device events to the plugin's services. All device
 * connection events go to the device information agent. Reset goes to both the serializer and the
 * presenter manager. Save, open, create, rollback and apply are handed to their services by
 * component id. Commands that carry a return address are wrapped, so that a failure is sent back
 * on their return channel as a SystemErrorResult; this includes the InvalidOperationException
 * thrown for a wrong number of file names.
 */
using System;
using System.Threading.Tasks;
using UniformResourceName;
using AgentModel.Contract;
using FunctionalProgramming;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;

namespace ConnectionSettings.Infrastructure.Adapters;

public sealed class MessageAdapter : MessageConsumer
{
    private readonly IAddNewSettingsService _addNewDeviceSettingsService;
    private readonly IOpenSettingsFromFileService _openSettingsFromFileService;
    private readonly IAgent _saveSettingsService;
    private readonly IAgent _updateDeviceInformationService;
    private readonly IAgent<ISerializerMessage> _serializer;
    private readonly IReplyAgent<IPresenterManagerMessage> _presenterManager;
    private readonly IRollBackService _rollBackService;
    private readonly IApplyConnectionSettingsService _applyConnectionSettingsService;

    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IAddNewSettingsService addNewDeviceSettingsService,
        [InjectAgent(InjectingAgentType.SaveSettingsService)] IAgent saveSettingsService,
        IAgent<ISerializerMessage> serializer,
        IOpenSettingsFromFileService openSettingsFromFileService,
        [InjectAgent(InjectingAgentType.UpdateDeviceInformationService)] IAgent updateDeviceInformationService,
        IReplyAgent<IPresenterManagerMessage> presenterManager,
        IRollBackService rollBackService,
        IApplyConnectionSettingsService applyConnectionSettingsService)
        : base(errorHandler.Send)
    {
        _addNewDeviceSettingsService = addNewDeviceSettingsService;
        _saveSettingsService = saveSettingsService;
        _serializer = serializer;
        _openSettingsFromFileService = openSettingsFromFileService;
        _updateDeviceInformationService = updateDeviceInformationService;
        _presenterManager = presenterManager;
        _rollBackService = rollBackService;
        _applyConnectionSettingsService = applyConnectionSettingsService;

        // All four device events are forwarded unchanged to the same agent.
        RegisterEventHandler<DeviceConnectedEvent>(Handle);
        RegisterEventHandler<DeviceConnectionLostEvent>(Handle);
        RegisterEventHandler<StartPollingFailedEvent>(Handle);
        RegisterEventHandler<DeviceDisconnectedEvent>(Handle);
        // Reset, save, open, create and verify use the wrapper. Rollback and apply do not, so this
        // adapter never sends their failures to a return channel.
        RegisterCommandHandler<ResetCommand>(HandleReturnAddressCommand<ResetCommand>(Handle));
        RegisterCommandHandler<SaveComponentCommand>(HandleReturnAddressCommand<SaveComponentCommand>(Handle));
        RegisterCommandHandler<RollbackComponentChangesCommand>(Handle);
        RegisterCommandHandler<OpenComponentFromFileCommand>(HandleReturnAddressCommand<OpenComponentFromFileCommand>(Handle));
        RegisterCommandHandler<ApplyConnectionSettingsCommand>(Handle);
        RegisterCommandHandler<CreateComponentByFileNamesCommand>(HandleReturnAddressCommand<CreateComponentByFileNamesCommand>(Handle));
        RegisterCommandHandler<VerifyComponentCommand>(HandleReturnAddressCommand<VerifyComponentCommand>(Handle));
    }

    public override Urn PluginUrn { get; } = Urn.FromNss(Application.Constants.PluginName);

    /// <summary>
    /// Builds a handler that runs the given one and, if it throws or fails, replies with a
    /// SystemErrorResult that carries the exception.
    /// </summary>
    private static Func<T, Task> HandleReturnAddressCommand<T>(Func<T, Task> handle) where T: ReturnAddressCommand => 
        c => Prelude
            .TryCatch(() => handle(c))
            .MatchError(
                ex => c.Header.ReturnChannel.Send(
                    new SystemErrorResult(ex)).AsTask());

    private Task Handle(ApplyConnectionSettingsCommand c) =>
        _applyConnectionSettingsService.ApplyCurrentSettings(c.ConnectionSettingsComponentUId, _presenterManager);

    private Task Handle(OpenComponentFromFileCommand command)
    {
        // Exactly one file is required. Zero or several files throw, and the wrapper turns that
        // into an error reply.
        if (command.FileNames.Length != 1)
            throw new InvalidOperationException();

        return _openSettingsFromFileService.Open(command.ComponentUId, command.FileNames[0], command.Header);
    }

    private Task Handle(RollbackComponentChangesCommand command) =>
        _rollBackService.Rollback(command.ComponentUId,
            (command.Header?.ReturnChannel).AsOption());

    /// <summary>
    /// Only posts the Save message; this handler sends no reply itself.
    /// </summary>
    private Task Handle(SaveComponentCommand command) =>
        _saveSettingsService.Send(new Save(command.Header, command.ComponentUId));

    /// <summary>
    /// The same Reset instance goes to the serializer and to the presenter manager, which clears
    /// every stored presenter. A SuccessfulResult is then sent on the return channel.
    /// </summary>
    private Task Handle(ResetCommand command) =>
        Prelude.Some(new Reset())
            .Tap(c => Task.WhenAll(
                _serializer.Send(c),
                _presenterManager.Send(c)))
            .Tap(
                _ => command.Header.ReturnChannel.Send(SuccessfulResult.Instance));

    /// <summary>
    /// The same one-file rule as opening: a count of 1 adds the new settings, and any other count
    /// throws.
    /// </summary>
    private Task Handle(CreateComponentByFileNamesCommand command) =>
        command.FileNames.Length switch
        {
            1 =>
                _addNewDeviceSettingsService.AddNew(command.ComponentUId, command.FileNames[0], command.Header),
            _ => throw new InvalidOperationException()
        };

    private Task Handle(DeviceConnectedEvent ev) =>
        _updateDeviceInformationService.Send(ev);

    private Task Handle(DeviceDisconnectedEvent ev) =>
        _updateDeviceInformationService.Send(ev);

    private Task Handle(StartPollingFailedEvent ev) =>
        _updateDeviceInformationService.Send(ev);

    private Task Handle(DeviceConnectionLostEvent ev) =>
        _updateDeviceInformationService.Send(ev);

    /// <summary>
    /// Verification always succeeds, and nothing about the component is checked.
    /// </summary>
    private static async Task Handle(VerifyComponentCommand c) =>
        await c.Header.ReturnChannel.Send(SuccessfulResult.Instance);
}
