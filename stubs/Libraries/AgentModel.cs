// Stand-in for the maker's agent library (AgentModel, AgentModel.Contract); not this project's code.
// An agent queues its messages and handles them one at a time, in order, on its TaskScheduler.
namespace AgentModel.Contract
{
    public interface IAgent
    {
        Task Send(object message);
    }

    public interface IAgent<in T>
    {
        Task Send(T message);
    }

    public interface IReplyAgent<in T> : IAgent<T>
    {
        Task<TResult> Ask<TResult>(T message);
        StopWaiting Stop();
        string Name { get; }
    }

    public sealed record LogMessage(string Source, string Text);

    /// <summary>Completes when the messages queued before Stop have been handled.</summary>
    public sealed record StopWaiting(Task Completion);
}

namespace AgentModel
{
    using AgentModel.Contract;

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }

    public static class Agent
    {
        public static string NameFromType<T>() => typeof(T).FullName ?? typeof(T).Name;

        public static string NameFromType(object instance) => instance.GetType().FullName ?? instance.GetType().Name;

        public static IReplyAgent<T> Start<T>(
            string name,
            Func<T, Task> handle,
            Func<T, Task<object?>> handleAsk,
            Func<Exception, Task> onError,
            Func<LogMessage, Task> log,
            TaskScheduler? scheduler = null) =>
            new QueueAgent<T>(name, handle, handleAsk, onError, log, scheduler ?? TaskScheduler.Default);

        private sealed class QueueAgent<T>(
            string name,
            Func<T, Task> handle,
            Func<T, Task<object?>> handleAsk,
            Func<Exception, Task> onError,
            Func<LogMessage, Task> log,
            TaskScheduler scheduler) : IReplyAgent<T>
        {
            private readonly object _gate = new();
            private Task _tail = Task.CompletedTask;
            private bool _stopped;

            public string Name => name;

            public Task Send(T message)
            {
                Enqueue(async () =>
                {
                    try
                    {
                        await handle(message);
                    }
                    catch (Exception ex)
                    {
                        await onError(ex);
                    }
                });
                return Task.CompletedTask;
            }

            public Task<TResult> Ask<TResult>(T message)
            {
                var reply = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
                Enqueue(async () =>
                {
                    try
                    {
                        reply.SetResult((TResult)(await handleAsk(message))!);
                    }
                    catch (Exception ex)
                    {
                        reply.SetException(ex);
                        await onError(ex);
                    }
                });
                return reply.Task;
            }

            public StopWaiting Stop()
            {
                lock (_gate)
                {
                    _stopped = true;
                    return new StopWaiting(_tail);
                }
            }

            private void Enqueue(Func<Task> work)
            {
                lock (_gate)
                {
                    if (_stopped)
                    {
                        log(new LogMessage(name, "message dropped: the agent is stopped"));
                        return;
                    }

                    _tail = _tail.ContinueWith(_ => work(), CancellationToken.None,
                        TaskContinuationOptions.None, scheduler).Unwrap();
                }
            }
        }
    }

    /// <summary>Dispatches a message to the handler registered for its type.</summary>
    public sealed class MessageRegistrator(string name)
    {
        private readonly Dictionary<Type, Func<object, Task>> _handlers = [];
        private readonly Dictionary<Type, Func<object, Task<object?>>> _askHandlers = [];

        public void RegisterHandler<T>(Action<T> handler) =>
            _handlers[typeof(T)] = message =>
            {
                handler((T)message);
                return Task.CompletedTask;
            };

        public void RegisterHandler<T>(Func<T, Task> handler) =>
            _handlers[typeof(T)] = message => handler((T)message);

        public void RegisterAskHandler<T, TResult>(Func<T, TResult> handler) =>
            _askHandlers[typeof(T)] = message => Task.FromResult<object?>(handler((T)message));

        public void RegisterAskHandler<T, TResult>(Func<T, Task<TResult>> handler) =>
            _askHandlers[typeof(T)] = async message => await handler((T)message);

        public Task Handle(object message) => Find(_handlers, message)(message);

        public Task<object?> HandleAsk(object message) => Find(_askHandlers, message)(message);

        private TValue Find<TValue>(Dictionary<Type, TValue> handlers, object message) =>
            handlers.TryGetValue(message.GetType(), out var handler)
                ? handler
                : throw new InvalidOperationException($"{name} has no handler for {message.GetType().Name}");
    }

    /// <summary>An agent whose handlers the subclass registers in its constructor.</summary>
    public abstract class BaseReplyAgent<T> : IReplyAgent<T>, IAgent
    {
        private readonly MessageRegistrator _registrator;
        private readonly IReplyAgent<T> _self;

        protected BaseReplyAgent(
            IAgent<Exception> errorHandler,
            TaskScheduler? scheduler = null,
            IAgent<LogMessage>? logAgent = null)
        {
            _registrator = new MessageRegistrator(Agent.NameFromType(this));
            _self = Agent.Start<T>(
                Agent.NameFromType(this),
                message => _registrator.Handle(message!),
                message => _registrator.HandleAsk(message!),
                errorHandler.Send,
                message => logAgent?.Send(message) ?? Task.CompletedTask,
                scheduler);
        }

        public string Name => _self.Name;

        public Task Send(T message) => _self.Send(message);

        Task IAgent.Send(object message) => _self.Send((T)message);

        public Task<TResult> Ask<TResult>(T message) => _self.Ask<TResult>(message);

        public StopWaiting Stop() => _self.Stop();

        protected void RegisterHandler<TMessage>(Action<TMessage> handler) => _registrator.RegisterHandler(handler);

        protected void RegisterHandler<TMessage>(Func<TMessage, Task> handler) => _registrator.RegisterHandler(handler);

        protected void RegisterAskHandler<TMessage, TResult>(Func<TMessage, TResult> handler) =>
            _registrator.RegisterAskHandler(handler);

        protected void RegisterAskHandler<TMessage, TResult>(Func<TMessage, Task<TResult>> handler) =>
            _registrator.RegisterAskHandler(handler);
    }
}
