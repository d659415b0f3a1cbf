// Stand-in for the host editor: the window with the command buttons and the tab; not this project's code.
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ConnectionSettings.Infrastructure;
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;

namespace Host;

internal sealed class HostWindow : Window
{
    private readonly Guid _componentId = Guid.NewGuid();
    private readonly ConnectionSettingsPlugin _plugin;
    private readonly TextBlock _answer = new() { Text = "No answer yet" };
    private readonly TextBlock _tabTitle = new() { FontWeight = FontWeight.Bold, FontSize = 16 };
    private readonly ContentControl _tab = new();

    public HostWindow(string? settingsPath)
    {
        var device = new DeviceStandIn();
        _plugin = new ConnectionSettingsPlugin(new ConsoleErrorHandler(), new ConsoleLogAgent(), device);
        device.Plugin = _plugin.MessageAdapter;
        DataTemplates.Add(_plugin.ViewTemplate); // shows an EditorPresenter with the plug-in's view
        string[] files = settingsPath is null ? [] : [settingsPath];

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        void Add(string name, Func<Header, object> command, bool showsTab = false)
        {
            var button = new Button { Content = name };
            button.Click += (_, _) => Send(name, command, showsTab);
            buttons.Children.Add(button);
        }

        Add("New", h => new CreateComponentByFileNamesCommand { ComponentUId = _componentId, FileNames = files, Header = h }, true);
        Add("Open", h => new OpenComponentFromFileCommand { ComponentUId = _componentId, FileNames = files, Header = h }, true);
        Add("Save", h => new SaveComponentCommand { ComponentUId = _componentId, Header = h });
        Add("Rollback", h => new RollbackComponentChangesCommand { ComponentUId = _componentId, Header = h });
        Add("Reset", h => new ResetCommand { Header = h });
        Add("Verify", h => new VerifyComponentCommand { Header = h });
        Add("Apply", _ => new ApplyConnectionSettingsCommand { ConnectionSettingsComponentUId = _componentId });

        Title = $"Host stand-in: {settingsPath ?? "(no file)"}";
        Width = 1100;
        Height = 800;
        // The buttons sit at the bottom: the plug-in shows its notifications at the window's top centre.
        var bottom = new StackPanel { Margin = new Avalonia.Thickness(8), Spacing = 8, Children = { _answer, buttons } };
        _tabTitle.Margin = new Avalonia.Thickness(8);
        DockPanel.SetDock(bottom, Dock.Bottom);
        DockPanel.SetDock(_tabTitle, Dock.Top);
        Content = new DockPanel { Children = { bottom, _tabTitle, _tab } };
    }

    private void Send(string name, Func<Header, object> command, bool showsTab)
    {
        var channel = new ReturnChannel(result =>
        {
            _answer.Text = result switch
            {
                SuccessfulResult => $"{name}: Success",
                SystemErrorResult error => $"{name}: {error.Exception.Message}",
                _ => $"{name}: {result}",
            };
            // Open still opens the tab, with empty values, when it answers an error.
            if (showsTab && (result is SuccessfulResult || name == "Open"))
                _ = ShowTab();
        });
        _ = _plugin.MessageAdapter.Receive(command(new Header(channel)));
    }

    private async Task ShowTab()
    {
        try
        {
            var document = await _plugin.DocumentFactory.CreateDocument(_componentId);
            _tabTitle.DataContext = document;
            _tabTitle[!TextBlock.TextProperty] = new Binding(nameof(TabDocument.Title));
            _tab.Content = document;
        }
        catch (Exception ex)
        {
            _answer.Text += $" (no tab: {ex.Message})";
        }
    }

    /// <summary>The host's return channel: shows the answer on the UI thread.</summary>
    private sealed class ReturnChannel(Action<CommandResult> show) : IReturnChannel
    {
        public ValueTask Send(CommandResult result)
        {
            Dispatcher.UIThread.Post(() => show(result));
            return ValueTask.CompletedTask;
        }
    }
}
