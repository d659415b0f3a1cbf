// Stand-in for the host editor: starts Avalonia and shows one tab of the plug-in; not this project's code.
using AgentModel.Contract;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;

namespace Host;

internal static class Program
{
    /// <summary>The settings file given on the command line, if any.</summary>
    public static string? SettingsPath { get; private set; }

    [STAThread]
    public static void Main(string[] args)
    {
        SettingsPath = args.FirstOrDefault();
        AppBuilder.Configure<App>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);
    }
}

internal sealed class App : Avalonia.Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        // The plug-in must be created on the UI thread; HostWindow does that in its constructor.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new HostWindow(Program.SettingsPath);
        base.OnFrameworkInitializationCompleted();
    }
}

internal sealed class ConsoleErrorHandler : IAgent<Exception>
{
    public Task Send(Exception message)
    {
        Console.Error.WriteLine($"[error] {message}");
        return Task.CompletedTask;
    }
}

internal sealed class ConsoleLogAgent : IAgent<LogMessage>
{
    public Task Send(LogMessage message)
    {
        Console.WriteLine($"[log] {message.Source}: {message.Text}");
        return Task.CompletedTask;
    }
}
