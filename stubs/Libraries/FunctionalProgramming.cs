// Stand-in for the maker's functional-programming library; not this project's code.
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

public readonly struct Unit;

/// <summary>A value that may be missing.</summary>
public readonly struct Option<T>
{
    private readonly T _value;

    internal Option(T value)
    {
        _value = value;
        IsSome = true;
    }

    public bool IsSome { get; }

    public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none) => IsSome ? some(_value) : none();

    public T Unwrap() => IsSome ? _value : throw new InvalidOperationException("The option has no value.");
}

/// <summary>The outcome of an operation that TryCatch ran: its value, or the exception it failed with.</summary>
public sealed class Result<T>(Task<T> outcome)
{
    public Result<T> OnFailure(Func<Exception, Task> onFailure) => new(OnFailureAsync(onFailure));

    public Result<T> Finally(Action action) => new(FinallyAsync(action));

    [OverloadResolutionPriority(1)]
    public async Task Match(Func<T, Task> onSuccess, Func<Exception, Task> onFailure)
    {
        T value;
        try
        {
            value = await outcome;
        }
        catch (Exception ex)
        {
            await onFailure(ex);
            return;
        }

        await onSuccess(value);
    }

    public Task Match(Func<T, Task> onSuccess, Func<Exception, ValueTask> onFailure) =>
        Match(onSuccess, ex => onFailure(ex).AsTask());

    public Task MatchError(Func<Exception, Task> onFailure) => Match(_ => Task.CompletedTask, onFailure);

    private async Task<T> OnFailureAsync(Func<Exception, Task> onFailure)
    {
        try
        {
            return await outcome;
        }
        catch (Exception ex)
        {
            await onFailure(ex);
            throw;
        }
    }

    private async Task<T> FinallyAsync(Action action)
    {
        try
        {
            return await outcome;
        }
        finally
        {
            action();
        }
    }
}

public static class Prelude
{
    public static Option<T> Some<T>(T value) => new(value);

    public static Result<Unit> TryCatch(Action action)
    {
        try
        {
            action();
            return new Result<Unit>(Task.FromResult(default(Unit)));
        }
        catch (Exception ex)
        {
            return new Result<Unit>(Task.FromException<Unit>(ex));
        }
    }

    public static Result<Unit> TryCatch(Func<Task> action) => new(RunAsync(action));

    public static Result<T> TryCatch<T>(Func<Task<T>> action) => new(RunAsync(action));

    private static async Task<Unit> RunAsync(Func<Task> action)
    {
        await action();
        return default;
    }

    private static async Task<T> RunAsync<T>(Func<Task<T>> action) => await action();
}

public static class Extensions
{
    public static Option<T> AsOption<T>(this T? value) where T : class =>
        value is null ? default : Prelude.Some(value);

    public static Option<TValue> GetValueOrNone<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary.TryGetValue(key, out var value) ? Prelude.Some(value) : default;

    public static async Task<Option<T>> Tap<T>(this Option<T> option, Func<T, Task> action)
    {
        if (option.IsSome)
            await action(option.Unwrap());
        return option;
    }

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> option, Func<T, ValueTask> action) =>
        await (await option).Tap(value => action(value).AsTask());

    public static async Task<T> Then<T>(this Task task, Func<T> next)
    {
        await task;
        return next();
    }

    public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, TResult> next) => next(await task);

    public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, Task<TResult>> next) =>
        await next(await task);

    public static async Task UsingAsync<T>(this T resource, Func<T, Task> use) where T : IAsyncDisposable
    {
        await using (resource)
            await use(resource);
    }
}
