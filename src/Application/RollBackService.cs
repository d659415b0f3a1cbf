using AgentModel.Contract;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace ConnectionSettings.Application;

public interface IRollBackService
{
    Task Rollback(Guid componentUId, Option<IReturnChannel> returnChannel);
}

/// <summary>
/// Gives the presenter back the address and port saved in the component's file. The answer goes
/// to the return channel when the host gave one; without one, a failure goes to the error handler.
/// </summary>
internal sealed class RollBackService(
    IAgent<Exception> errorHandler,
    IReplyAgent<ISerializerMessage> serializer,
    IReplyAgent<IPresenterManagerMessage> presenterManager) : IRollBackService
{
    public Task Rollback(Guid componentUId, Option<IReturnChannel> returnChannel) =>
        Prelude.TryCatch(async () =>
            {
                var saved = await serializer.Ask<Option<DeserializeResult>>(new Deserialize(componentUId));
                var settings = saved.Unwrap();
                var presenter = await presenterManager.GetPresenter(componentUId);
                await presenter.Send(new UpdateConnectionSettings(settings.IpAddress, settings.Port));
            })
            .Match(
                _ => returnChannel.Match(
                    channel => channel.Send(SuccessfulResult.Instance).AsTask(),
                    () => Task.CompletedTask),
                ex => returnChannel.Match(
                    channel => channel.Send(new SystemErrorResult(ex)).AsTask(),
                    () => errorHandler.Send(ex)));
}
