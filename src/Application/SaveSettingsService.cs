/*
 * Saves a component in two steps handled by this one agent: a Save message reads the presenter's
 * current settings and sends Serialize with this agent as Sender, and the serializer's
 * SerializeResult then marks the presenter as saved and answers the host.
 */
using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace ConnectionSettings.Application;

/// <summary>
/// Saves a component: the presenter's current address and port go to the serializer, and once the
/// file is written the presenter is marked as saved and the host is answered.
/// </summary>
internal sealed class SaveSettingsService : BaseReplyAgent<object>
{
    private readonly IAgent<ISerializerMessage> _serializer;
    private readonly IReplyAgent<IPresenterManagerMessage> _presenterManager;

    public SaveSettingsService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ISerializerMessage> serializer,
        IReplyAgent<IPresenterManagerMessage> presenterManager) : base(errorHandler, null, logAgent)
    {
        _serializer = serializer;
        _presenterManager = presenterManager;
        RegisterHandler<Save>(Handle);
        RegisterHandler<SerializeResult>(Handle);
    }

    /// <summary>
    /// A failure in either step, such as an unknown component id in GetPresenter, is sent to the
    /// Header's return channel as a SystemErrorResult.
    /// </summary>
    private Task Handle(Save c) =>
        Prelude.TryCatch(async () =>
            {
                var presenter = await _presenterManager.GetPresenter(c.ComponentUId);
                var settings = await presenter.Ask<GetCurrentSettingsResult>(new GetCurrentSettings());
                // Each value is saved as entered, whatever its IsValid flag; the Header goes along
                // so the second step can answer the channel the host gave with Save.
                await _serializer.Send(new Serialize(c.Header, c.ComponentUId, settings.IpAddress.Value, settings.Port.Value, this));
            })
            .MatchError(ex => c.Header.ReturnChannel.Send(new SystemErrorResult(ex)).AsTask());

    private Task Handle(SerializeResult c) =>
        Prelude.TryCatch(async () =>
            {
                var presenter = await _presenterManager.GetPresenter(c.ComponentUId);
                await presenter.Send(new MarkAsSaved());
                await c.Header.ReturnChannel.Send(SuccessfulResult.Instance);
            })
            .MatchError(ex => c.Header.ReturnChannel.Send(new SystemErrorResult(ex)).AsTask());
}
