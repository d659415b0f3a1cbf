/*
 * Stands in for the host editor in the headless Avalonia tests. The assembly attribute points the
 * headless test runner at TestApp. Each TestHost builds a ConnectionSettingsPlugin, passing itself
 * for all three constructor arguments. Commands enter through the plugin's message adapter, and
 * results come back through an unbounded channel that Answer reads with a five-second limit.
 * Reported exceptions and raised events are kept in lists for the tests to inspect. Every host
 * owns a fresh temporary folder, which is created in the constructor and deleted with its contents
 * on Dispose.
 */
using System.Diagnostics;
using System.Threading.Channels;
using AgentModel.Contract;
using Avalonia;
using Avalonia.Controls.Notifications;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using ConnectionSettings.Infrastructure;
using ConnectionSettings.Infrastructure.Adapters;
using EditorModule.MessageSystem;

[assembly: AvaloniaTestApplication(typeof(ConnectionSettings.Tests.TestApp))]

namespace ConnectionSettings.Tests;

public sealed class TestApp : Avalonia.Application
{
    /// <summary>
    /// The Fluent theme supplies the control templates, so the view test can find TextBlock,
    /// TextBox, Button and NotificationCard parts in the visual tree.
    /// </summary>
    public override void Initialize() => Styles.Add(new FluentTheme());

    /// <summary>
    /// The headless test framework calls this through the assembly attribute; it runs the app on
    /// the headless platform with default options.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>Plays the host editor: starts the plug-in, sends it commands and records what comes back.</summary>
internal sealed class TestHost : IAgent<Exception>, IAgent<LogMessage>, IEventHandler, IReturnChannel, IDisposable
{
    /// <summary>
    /// Being unbounded, writes never wait. Answers are read in arrival order, so an answer that is
    /// never read would be returned by the next Answer call.
    /// </summary>
    private readonly Channel<CommandResult> _answers = Channel.CreateUnbounded<CommandResult>();

    public TestHost()
    {
        // Auto-property initializers run before this body, so Folder already holds its unique
        // path; it must exist before Open writes the settings file.
        Directory.CreateDirectory(Folder);
        Plugin = new ConnectionSettingsPlugin(this, this, this);
    }

    public ConnectionSettingsPlugin Plugin { get; }
    /// <summary>
    /// A new Guid per host keeps tests that run in parallel from sharing a folder.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cs-tests-" + Guid.NewGuid());
    public string File => Path.Combine(Folder, "settings.json");
    public Guid Id { get; } = Guid.NewGuid();
    public List<Exception> Errors { get; } = [];
    public List<object> Events { get; } = [];
    /// <summary>
    /// A new Header is built from this host on each access.
    /// </summary>
    public Header Header => new(this);

    /// <summary>
    /// Exceptions the plugin reports are collected so tests can assert on them, as the device test
    /// does with Assert.Empty(Errors).
    /// </summary>
    public Task Send(Exception message)
    {
        Errors.Add(message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Log messages are dropped.
    /// </summary>
    public Task Send(LogMessage message) => Task.CompletedTask;

    public Task Send(object @event)
    {
        Events.Add(@event);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The plugin's answer to each command is queued here for Answer to pick up.
    /// </summary>
    public ValueTask Send(CommandResult result) => _answers.Writer.WriteAsync(result);

    /// <summary>Delivers a command and waits for its answer on the return channel.</summary>
    public async Task<CommandResult> Command(object command)
    {
        // The command is delivered before waiting. If no answer arrives within five seconds,
        // WaitAsync throws TimeoutException and the test fails.
        await Deliver(command);
        return await Answer();
    }

    public Task<CommandResult> Answer() => _answers.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

    public Task Deliver(object message) => Plugin.MessageAdapter.Receive(message);

    public List<Notification> Notifications { get; } = [];

    public async Task<EditorPresenter> Document() =>
        (EditorPresenter)await Plugin.DocumentFactory.CreateDocument(Id);

    /// <summary>A tab opened with New, or with Open of a file holding these values.</summary>
    public async Task<EditorPresenter> Open(string ipAddress = "", string port = "")
    {
        // The $$ raw string keeps single braces literal and interpolates only within double
        // braces. The values are inserted without JSON escaping, so they must not contain quotes
        // or backslashes. The defaults give a file with both fields empty.
        await System.IO.File.WriteAllTextAsync(File, $$"""{"IpAddress":"{{ipAddress}}","Port":"{{port}}"}""");
        Assert.IsType<SuccessfulResult>(await Command(new EditorModule.Messages.Commands.OpenComponentFromFileCommand
        {
            ComponentUId = Id, FileNames = [File], Header = Header
        }));
        return await Document();
    }

    /// <summary>Records the presenter's notifications, as the view would show them.</summary>
    public EditorPresenter Listen(EditorPresenter presenter)
    {
        // Each notification the presenter raises is appended to Notifications in order.
        presenter.NotifyMessage.Register(Notifications.Add);
        return presenter;
    }

    public static async Task Eventually(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        // The condition is checked before each wait, so one that is already true returns at once.
        // Otherwise it is polled every 10 ms and the test fails with "timed out" after five
        // seconds.
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// A recursive delete also removes the settings file.
    /// </summary>
    public void Dispose() => Directory.Delete(Folder, true);
}
