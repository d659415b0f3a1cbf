/*
 * Creates a settings component in two steps: AddNew sends Initialize to the serializer with this
 * agent as Sender, and the serializer's InitializeResult comes back to Handle, which adds a
 * presenter with an empty address and port and then answers the host.
 */
using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Application;

public interface IAddNewSettingsService
{
    Task AddNew(Guid componentUId, string fileName, Header header);
}

/// <summary>
/// A new component: the serializer writes an empty settings file, then the component gets a
/// presenter with empty values and the host is answered.
/// </summary>
internal sealed class AddNewSettingsService : BaseReplyAgent<InitializeResult>, IAddNewSettingsService
{
    private readonly IAgent<ISerializerMessage> _serializer;
    private readonly IAgent<IPresenterManagerMessage> _presenterManager;

    public AddNewSettingsService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ISerializerMessage> serializer,
        IAgent<IPresenterManagerMessage> presenterManager) : base(errorHandler, null, logAgent)
    {
        _serializer = serializer;
        _presenterManager = presenterManager;
        RegisterHandler<InitializeResult>(Handle);
    }

    public Task AddNew(Guid componentUId, string fileName, Header header) =>
        _serializer.Send(new Initialize(header, componentUId, fileName, this));

    /// <summary>
    /// The Header travels inside Initialize and InitializeResult, so the answer reaches the return
    /// channel the host gave AddNew; the presenter is added before that answer is sent.
    /// </summary>
    private async Task Handle(InitializeResult c)
    {
        await _presenterManager.Send(new AddNewPresenter(c.ComponentUId, string.Empty, string.Empty));
        await c.Header.ReturnChannel.Send(SuccessfulResult.Instance);
    }
}
