using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Application;

public interface IOpenSettingsFromFileService
{
    Task Open(Guid componentUId, string fileName, Header header);
}

/// <summary>
/// Opens a component from its settings file. A file that can't be read has been replaced by a
/// default one, so the component still gets a presenter, with empty values, and the host gets the
/// error.
/// </summary>
internal sealed class OpenSettingsFromFileService : BaseReplyAgent<DeserializeFromFileResult>, IOpenSettingsFromFileService
{
    private readonly IAgent<ISerializerMessage> _serializer;
    private readonly IAgent<IPresenterManagerMessage> _presenterManager;

    public OpenSettingsFromFileService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ISerializerMessage> serializer,
        IAgent<IPresenterManagerMessage> presenterManager) : base(errorHandler, null, logAgent)
    {
        _serializer = serializer;
        _presenterManager = presenterManager;
        RegisterHandler<DeserializeFromFileResult>(Handle);
    }

    public Task Open(Guid componentUId, string fileName, Header header) =>
        _serializer.Send(new DeserializeFromFile(header, componentUId, fileName, this));

    private async Task Handle(DeserializeFromFileResult c)
    {
        await _presenterManager.Send(new AddNewPresenter(c.ConnectionSettingsComponentUId, c.IpAddress, c.Port));
        await c.Header.ReturnChannel.Send(c.Exception is null ? SuccessfulResult.Instance : new SystemErrorResult(c.Exception));
    }
}
