/*
 * Receives editor commands and device events for the connection-settings plugin and routes each to
 * the matching service or agent. Device connect, disconnect and polling events go unchanged to the
 * device information agent. Commands are dispatched by type through a private registrator. For the
 * ReturnAddressCommand registration, a thrown exception is sent back on the command's return
 * channel as a SystemErrorResult. Reset is passed on to the serializer and the presenter manager,
 * while verify and disable-online-mode need no service.
 */
using System;
using System.Threading.Tasks;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using EditorModule.Messages;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.OnlineMode;
using FunctionalProgramming;
using UniformResourceName;
using ConnectionStatus = ConnectionSettings.Application.ConnectionStatus;
using MessageRegistrator = AgentModel.MessageRegistrator;
using VerifyComponentCommand = EditorModule.Messages.Commands.VerifyComponentCommand;

namespace ConnectionSettings.Infrastructure.Adapters;

public sealed class MessageAdapter : MessageConsumer
{
    private readonly IAddNewSettingsService _addNewDeviceSettingsService;
    private readonly IOpenSettingsFromFileService _openSettingsFromFileService;
    /// <summary>
    /// Untyped agents chosen by InjectAgent: one receives Save messages, the other raw device
    /// events.
    /// </summary>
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
        IApplyConnectionSettingsService applyConnectionSettingsService) : base(errorHandler.Send)
    {
        _addNewDeviceSettingsService = addNewDeviceSettingsService;
        _saveSettingsService = saveSettingsService;
        _serializer = serializer;
        _openSettingsFromFileService = openSettingsFromFileService;
        _updateDeviceInformationService = updateDeviceInformationService;
        _presenterManager = presenterManager;
        _rollBackService = rollBackService;
        _applyConnectionSettingsService = applyConnectionSettingsService;

        // Type-based dispatcher shared by both command registrations below; every command Handle
        // overload is added to it rather than to the base class.
        var commandRegistrator = new MessageRegistrator(Agent.NameFromType<MessageAdapter>());

        // Events register on the base class directly and bypass the registrator.
        RegisterEventHandler<DeviceConnectedEvent>(Handle);
        RegisterEventHandler<DeviceDisconnectedEvent>(Handle);
        RegisterEventHandler<StartPollingFailedEvent>(Handle);
        RegisterEventHandler<DevicePollingStoppedEvent>(Handle);

        // Все команды нужно обрабатывать так, так как они приходят в основной обработчик
        RegisterCommandHandler<ReturnAddressCommand>(c => Prelude
            .TryCatch(() => commandRegistrator.Handle(c))
            .MatchError(ex => c.Header.ReturnChannel
                .Send(new SystemErrorResult(ex))
                .AsTask()));
        // Plain commands reach the same registrator without the wrapper above, so their failures
        // are not reported on a return channel here.
        RegisterCommandHandler<Command>(commandRegistrator.Handle);

        commandRegistrator.RegisterHandler<EditorModule.Messages.Commands.ResetCommand>(Handle);
        
        commandRegistrator.RegisterHandler<SaveComponentCommand>(Handle);
        commandRegistrator.RegisterHandler<RollbackComponentChangesCommand>(Handle);
        commandRegistrator.RegisterHandler<OpenComponentFromFileCommand>(Handle);
        commandRegistrator.RegisterHandler<ApplyConnectionSettingsCommand>(Handle);
        commandRegistrator.RegisterHandler<CreateComponentByFileNamesCommand>(Handle);

        commandRegistrator.RegisterHandler<DisableOnlineModeCommand>(Handle);
        commandRegistrator.RegisterHandler<VerifyComponentCommand>(Handle);
    }

    public override Urn PluginUrn { get; } = Urn.FromNss(Constants.PluginName);

    /// <summary>
    /// Applies the component's current editor settings; the service gets the presenter manager
    /// along with the component id.
    /// </summary>
    private Task Handle(ApplyConnectionSettingsCommand c)
        => _applyConnectionSettingsService.ApplyCurrentSettings(c.ConnectionSettingsComponentUId, _presenterManager);

    /// <summary>
    /// Exactly one file is accepted; any other count throws. If this arrives as a
    /// ReturnAddressCommand, the wrapper reports the throw on its return channel.
    /// </summary>
    private Task Handle(OpenComponentFromFileCommand command)
    {
        if (command.FileNames.Length != 1)
        {
            throw new InvalidOperationException();
        }

        return _openSettingsFromFileService.Open(command.ComponentUId, command.FileNames[0], command.Header);
    }

    private Task Handle(RollbackComponentChangesCommand command) =>
        _rollBackService.Rollback(command.ComponentUId);
    /// <summary>
    /// The returned task is the Send into the save agent, and the command header travels inside the
    /// Save message.
    /// </summary>
    private Task Handle(SaveComponentCommand command) =>
        _saveSettingsService.Send(new Save(command.Header, command.ComponentUId));

    /// <summary>
    /// One Reset instance is sent to both the serializer and the presenter manager. The success
    /// reply goes on the return channel in a separate step whose send is not awaited.
    /// </summary>
    private Task Handle(EditorModule.Messages.Commands.ResetCommand command) =>
        Prelude.Some(new Reset())
            .Tap(c => Task.WhenAll(
                _serializer.Send(c),
                _presenterManager.Send(c)))
            .Tap(_ =>
            {
                // Тут важно не делать await и вернуть то, что не ждет ответа от основого обработчика.
                command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
            });

    /// <summary>
    /// Same rule as opening: one file name adds new settings for the component, and any other count
    /// throws.
    /// </summary>
    private Task Handle(CreateComponentByFileNamesCommand command)
    {
        if (command.FileNames.Length == 1)
        {
            return _addNewDeviceSettingsService.AddNew(command.ComponentUId, command.FileNames[0], command.Header);
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// All four device events go unchanged to the same agent.
    /// </summary>
    private Task Handle(DeviceConnectedEvent ev) => _updateDeviceInformationService.Send(ev);
    private Task Handle(DeviceDisconnectedEvent ev) => _updateDeviceInformationService.Send(ev);
    private Task Handle(StartPollingFailedEvent ev) => _updateDeviceInformationService.Send(ev);
    private Task Handle(DevicePollingStoppedEvent ev) => _updateDeviceInformationService.Send(ev);

    /// <summary>
    /// Completes at once with no work and no reply.
    /// </summary>
    private static Task Handle(DisableOnlineModeCommand c) => Task.CompletedTask;

    /// <summary>
    /// Verification always succeeds; the handler only awaits sending SuccessfulResult on the return
    /// channel.
    /// </summary>
    private static async Task Handle(VerifyComponentCommand c)
    {
        await c.Header.ReturnChannel.Send(SuccessfulResult.Instance);
    }
}
