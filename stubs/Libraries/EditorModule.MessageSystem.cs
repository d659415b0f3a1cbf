// Stand-in for the host editor's message system (EditorModule.MessageSystem); not this project's code.
using System.ComponentModel;
using UniformResourceName;

namespace EditorModule.MessageSystem;

/// <summary>Receives the host's commands and events and hands each to the handler registered for its type.</summary>
public abstract class MessageConsumer(Func<Exception, Task> errorHandler)
{
    private readonly Dictionary<Type, Func<object, Task>> _handlers = [];

    public abstract Urn PluginUrn { get; }

    /// <summary>Called by the host to deliver a command or an event; a failure goes to the error handler.</summary>
    public async Task Receive(object message)
    {
        try
        {
            if (_handlers.TryGetValue(message.GetType(), out var handler))
                await handler(message);
        }
        catch (Exception ex)
        {
            await errorHandler(ex);
        }
    }

    protected void RegisterEventHandler<T>(Func<T, Task> handler) => _handlers[typeof(T)] = m => handler((T)m);

    protected void RegisterCommandHandler<T>(Func<T, Task> handler) where T : Command =>
        _handlers[typeof(T)] = m => handler((T)m);
}

/// <summary>A document that the host shows in a tab.</summary>
public abstract class TabDocument(Guid uniqueId) : INotifyPropertyChanged
{
    private string _title = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public Guid UniqueId { get; } = uniqueId;

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
        }
    }

    public abstract Urn DocumentUrn { get; }

    public abstract bool IsModified();
}

public interface IDocumentFactoryV2
{
    Urn DocumentUrn { get; }

    Task<TabDocument> CreateDocument(Guid componentUId);
}

/// <summary>The host's side for the events that a plug-in raises.</summary>
public interface IEventHandler
{
    Task Send(object @event);
}

public abstract class Command;

public abstract class ReturnAddressCommand : Command
{
    public required Header Header { get; init; }
}

public sealed class Header(IReturnChannel returnChannel)
{
    public IReturnChannel ReturnChannel { get; } = returnChannel;
}

/// <summary>Carries a command's answer back to the host.</summary>
public interface IReturnChannel
{
    ValueTask Send(CommandResult result);
}

public abstract class CommandResult;

public sealed class SuccessfulResult : CommandResult
{
    public static SuccessfulResult Instance { get; } = new();

    private SuccessfulResult()
    {
    }
}

public sealed class SystemErrorResult(Exception exception) : CommandResult
{
    public Exception Exception { get; } = exception;
}
