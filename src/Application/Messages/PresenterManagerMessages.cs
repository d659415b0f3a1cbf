using AgentModel.Contract;

namespace ConnectionSettings.Application.Messages;

public interface IPresenterManagerMessage;

public sealed record AddNewPresenter(Guid ProjectComponentUId, string IpAddress, string Port) : IPresenterManagerMessage;

/// <summary>Both the serializer and the presenter manager forget every component on it.</summary>
public sealed record Reset : IPresenterManagerMessage, ISerializerMessage;

/// <summary>Asks for the component's presenter; the answer is null for an unknown id.</summary>
public sealed record GetPresenterByComponentUId(Guid ProjectComponentUId) : IPresenterManagerMessage;

/// <summary>Asks for the presenter that holds these settings; the answer is null when none does.</summary>
public sealed record GetPresentersByConnectionSettings(string Login, string Password, string IpAddress, string Port)
    : IPresenterManagerMessage;

public static class PresenterManagerExtensions
{
    /// <summary>The component's presenter; an unknown id throws.</summary>
    public static async Task<IReplyAgent<IEditorPresenterMessage>> GetPresenter(
        this IReplyAgent<IPresenterManagerMessage> presenterManager, Guid componentUId) =>
        await presenterManager.Ask<IReplyAgent<IEditorPresenterMessage>?>(new GetPresenterByComponentUId(componentUId))
        ?? throw new InvalidOperationException($"No settings component {componentUId} is open.");
}
