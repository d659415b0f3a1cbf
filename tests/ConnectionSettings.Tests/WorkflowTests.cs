/*
 * Drives each tab workflow end to end through a TestHost on the headless dispatcher. The host
 * sends editor commands (create, open, save, rollback, reset and verify), a connection-settings
 * apply command, or device events into the plugin. The tests then check the command result, the
 * settings file, the presenter's view model and title, the events the plugin raised, and the
 * notifications recorded through Listen. Effects that can arrive later are awaited with
 * TestHost.Eventually rather than asserted at once. Every test creates and disposes its own host,
 * so no file or component is shared between tests.
 */
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using Avalonia.VisualTree;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Adapters.ViewModels;
using ConnectionSettings.Infrastructure.Details.Views;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Tests;

/// <summary>Each workflow of the tab, driven as the host drives the plug-in.</summary>
public sealed class WorkflowTests
{
    [AvaloniaFact]
    public async Task New_writes_an_empty_settings_file_and_opens_an_empty_tab()
    {
        using var host = new TestHost();

        var answer = await host.Command(new CreateComponentByFileNamesCommand
        {
            ComponentUId = host.Id, FileNames = [host.File], Header = host.Header
        });

        Assert.IsType<SuccessfulResult>(answer);
        // Compact removes all whitespace, so the comparison does not depend on how the serializer
        // indents the file.
        Assert.Equal("{\"IpAddress\":\"\",\"Port\":\"\"}", Compact(File.ReadAllText(host.File)));
        var presenter = await host.Document();
        Assert.Equal(Resources.DocumentTitle, presenter.Title);
        // Both fields are empty right after creation, so each one already carries its validation
        // message.
        Assert.Equal(Resources.InvalidIpAddress, presenter.ViewModel.IpAddressErrorMessage);
        Assert.Equal(Resources.InvalidPort, presenter.ViewModel.PortErrorMessage);
    }

    [AvaloniaFact]
    public async Task Open_shows_the_values_of_the_file()
    {
        using var host = new TestHost();

        var presenter = await host.Open("10.0.0.5", "502");

        Assert.Equal(("10.0.0.5", "502"), (presenter.ViewModel.IpAddress, presenter.ViewModel.Port));
        Assert.Null(presenter.ViewModel.IpAddressErrorMessage);
        // Values equal to those in the file count as unmodified.
        Assert.False(presenter.IsModified());
    }

    [AvaloniaFact]
    public async Task Show_tab_displays_the_document_in_the_plugin_view_with_its_notifications()
    {
        using var host = new TestHost();
        var presenter = await host.Open("10.0.0.5", "502");
        var log = new BindingErrors();
        // Logger.Sink is static for the whole process, so it is set to null again at the end of
        // the test.
        Logger.Sink = log;

        // The plugin's ViewTemplate turns the presenter into an EditorView, and the presenter is
        // expected to be that view's DataContext.
        var window = new Window { Content = presenter, ContentTemplate = host.Plugin.ViewTemplate };
        window.Show();
        await presenter.Send(ShowNotification.AsFailure("failed", "because"));

        Assert.Same(presenter, window.GetVisualDescendants().OfType<EditorView>().Single().DataContext);
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(block => block.Text).ToList();
        Assert.Contains(Resources.IPAddress, texts);
        Assert.Contains(window.GetVisualDescendants().OfType<TextBox>(), box => box.Text == "10.0.0.5");
        Assert.Contains(window.GetVisualDescendants().OfType<Button>(), button => Equals(button.Content, Resources.Connect));
        await TestHost.Eventually(() => window.GetVisualDescendants().OfType<NotificationCard>().Any());
        // The XAML's FallbackValue=? of the edit commands is reported before the behaviors attach;
        // the commands do bind, as the Enter test shows.
        Assert.DoesNotContain(log.Errors, error => !error.Contains("FallbackValue"));
        // A document asked for under an Id that was never opened is expected to throw
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Plugin.DocumentFactory.CreateDocument(Guid.NewGuid()));
        window.Close();
        Logger.Sink = null;
    }

    [AvaloniaFact]
    public async Task Edit_validates_and_marks_the_title_once_while_the_values_differ_from_the_saved_ones()
    {
        using var host = new TestHost();
        var presenter = await host.Open();
        var viewModel = presenter.ViewModel;

        viewModel.IpAddress = "127.0.0.1";
        // Setting the property alone is followed by the edit command, which is expected to
        // validate the value and update the title.
        presenter.EditIpAddressCommand.Execute(null);
        presenter.EditPortCommand.Execute(null);

        Assert.Null(viewModel.IpAddressErrorMessage);
        Assert.Equal(Resources.InvalidPort, viewModel.PortErrorMessage);
        // Two edit commands still yield a single star.
        Assert.Equal(Resources.DocumentTitle + "*", presenter.Title);

        viewModel.IpAddress = "";
        presenter.EditIpAddressCommand.Execute(null);

        Assert.Equal(Resources.InvalidIpAddress, viewModel.IpAddressErrorMessage);
        // The star goes away once the values match the saved empty ones again, even though the
        // address is now invalid.
        Assert.Equal(Resources.DocumentTitle, presenter.Title);
    }

    [AvaloniaFact]
    public async Task Save_writes_address_and_port_and_clears_the_star()
    {
        using var host = new TestHost();
        var presenter = await host.Open();
        // Login is set but is not expected in the saved file, which holds only address and port.
        presenter.ViewModel.Login = "root";
        presenter.ViewModel.IpAddress = "127.0.0.1";
        presenter.ViewModel.Port = "8383";
        // Only the port edit command runs, yet the file is expected to hold the new address too,
        // so Save takes the view model's current values.
        presenter.EditPortCommand.Execute(null);

        var answer = await host.Command(new SaveComponentCommand { ComponentUId = host.Id, Header = host.Header });

        Assert.IsType<SuccessfulResult>(answer);
        Assert.Equal("{\"IpAddress\":\"127.0.0.1\",\"Port\":\"8383\"}", Compact(File.ReadAllText(host.File)));
        // The title is updated after the answer arrives, hence the polling.
        await TestHost.Eventually(() => presenter.Title == Resources.DocumentTitle);
    }

    [AvaloniaFact]
    public async Task Rollback_brings_back_the_saved_values()
    {
        using var host = new TestHost();
        var presenter = await host.Open("10.0.0.5", "502");
        presenter.ViewModel.IpAddress = "10.0.0.6";
        presenter.EditIpAddressCommand.Execute(null);

        var answer = await host.Command(new RollbackComponentChangesCommand { ComponentUId = host.Id, Header = host.Header });

        Assert.IsType<SuccessfulResult>(answer);
        // Rolled-back values show up asynchronously.
        await TestHost.Eventually(() => presenter.ViewModel.IpAddress == "10.0.0.5");
        Assert.Equal(Resources.DocumentTitle, presenter.Title);
    }

    [AvaloniaFact]
    public async Task Connect_asks_the_host_to_connect_and_ignores_clicks_and_applies_while_pending()
    {
        using var host = new TestHost();
        var presenter = await host.Open("127.0.0.1", "8383");
        presenter.ViewModel.Login = "root";

        presenter.ConnectCommand.Execute(presenter.ViewModel);
        // The second click and the apply command both come while the first connect is pending;
        // exactly one ConnectionStartedEvent is expected.
        presenter.ConnectCommand.Execute(presenter.ViewModel);
        await host.Deliver(new ApplyConnectionSettingsCommand { ConnectionSettingsComponentUId = host.Id });

        var started = Assert.IsType<ConnectionStartedEvent>(Assert.Single(host.Events));
        // The password was never set, so it goes out empty.
        Assert.Equal(("127.0.0.1", "8383", "root", ""), (started.IpAddress, started.Port, started.Login, started.Password));
        Assert.Equal(ConnectionStatus.Pending, presenter.ViewModel.ConnectionStatus);
        // The device address already shows the target address while the connection is pending.
        Assert.Equal("127.0.0.1", presenter.ViewModel.ConnectedDeviceIpAddress);
    }

    [AvaloniaFact]
    public async Task Apply_command_connects_with_the_current_settings()
    {
        using var host = new TestHost();
        await host.Open("127.0.0.1", "8383");

        await host.Deliver(new ApplyConnectionSettingsCommand { ConnectionSettingsComponentUId = host.Id });

        Assert.Equal("8383", Assert.IsType<ConnectionStartedEvent>(Assert.Single(host.Events)).Port);
    }

    [AvaloniaFact]
    public async Task Connect_with_invalid_settings_shows_why_and_stays_disconnected()
    {
        using var host = new TestHost();
        // An empty port is invalid. Listen is attached before connecting so the error notification
        // is caught.
        var presenter = host.Listen(await host.Open("127.0.0.1", ""));

        presenter.ConnectCommand.Execute(presenter.ViewModel);

        await TestHost.Eventually(() => host.Notifications.Count == 1);
        var notification = host.Notifications[0];
        Assert.Equal((NotificationType.Error, Resources.ConnectionCannotBeEstablished, Resources.InvalidPort),
            (notification.Type, notification.Title, notification.Message));
        // No event reaches the host when validation fails.
        Assert.Empty(host.Events);
        Assert.Equal(ConnectionStatus.NotConnected, presenter.ViewModel.ConnectionStatus);
        Assert.Equal(Constants.UnsetDeviceInformation, presenter.ViewModel.ConnectedDeviceIpAddress);
    }

    [AvaloniaFact]
    public async Task Device_connected_fills_the_device_panel()
    {
        using var host = new TestHost();
        var presenter = host.Listen(await host.Open("127.0.0.1", "8383"));

        // The event's IpAddress and Port match the tab's settings, which is what the tab is
        // expected to respond to.
        await host.Deliver(Connected());

        var viewModel = presenter.ViewModel;
        await TestHost.Eventually(() => host.Notifications.Count == 1);
        Assert.Equal(ConnectionStatus.Connected, viewModel.ConnectionStatus);
        Assert.Equal(("127.0.0.2", "PLC-1", "M200", "A", "1.2.3"), (viewModel.ConnectedDeviceIpAddress,
            viewModel.ConnectedDeviceName, viewModel.ConnectedDeviceModel, viewModel.ConnectedDeviceModification,
            viewModel.ConnectedDeviceFirmwareVersion));
        // IsAutorunMode true gives AutoRun and enables it; IsApplicationRunning false maps to
        // NotRunning.
        Assert.Equal((true, true, ApplicationStatus.NotRunning), (viewModel.AutoRun, viewModel.IsAutoRunEnabled, viewModel.ApplicationStatus));
        Assert.Equal(NotificationType.Success, host.Notifications[0].Type);

        // A second tab with the same address and port: the event still reaches a tab.
        Assert.IsType<SuccessfulResult>(await host.Command(new OpenComponentFromFileCommand
        {
            ComponentUId = Guid.NewGuid(), FileNames = [host.File], Header = host.Header
        }));
        // Only the first presenter is listened to, so the second notification is counted from it.
        await host.Deliver(Connected());
        await TestHost.Eventually(() => host.Notifications.Count == 2);
        Assert.Empty(host.Errors);
    }

    [AvaloniaFact]
    public async Task Disconnect_asks_the_host_and_resets_the_device_panel_when_it_answers()
    {
        using var host = new TestHost();
        var presenter = await host.Open("127.0.0.1", "8383");
        await host.Deliver(Connected());
        await TestHost.Eventually(() => presenter.ViewModel.ConnectionStatus == ConnectionStatus.Connected);

        // Connect on a connected tab asks the host to break the connection; the panel resets only
        // after DeviceDisconnectedEvent arrives.
        presenter.ConnectCommand.Execute(presenter.ViewModel);
        await host.Deliver(new DeviceDisconnectedEvent { IpAddress = "127.0.0.1", Port = "8383" });

        Assert.IsType<BreakConnectionStartedEvent>(Assert.Single(host.Events));
        await TestHost.Eventually(() => presenter.ViewModel.ConnectionStatus == ConnectionStatus.NotConnected);
        Assert.Equal(Constants.UnsetDeviceInformation, presenter.ViewModel.ConnectedDeviceName);
        Assert.False(presenter.ViewModel.IsAutoRunEnabled);
    }

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Device_failure_shows_the_error_status_and_the_reason(bool connectionLost)
    {
        using var host = new TestHost();
        var presenter = host.Listen(await host.Open("127.0.0.1", "8383"));
        await host.Deliver(Connected());

        // Both failure events are expected to produce the same error status and notification.
        await host.Deliver(connectionLost
            ? new DeviceConnectionLostEvent { IpAddress = "127.0.0.1", Port = "8383", ErrorMessage = "refused" }
            : new StartPollingFailedEvent { IpAddress = "127.0.0.1", Port = "8383", ErrorMessage = "refused" });

        await TestHost.Eventually(() => host.Notifications.Count == 2);
        Assert.Equal(ConnectionStatus.ConnectionError, presenter.ViewModel.ConnectionStatus);
        Assert.Equal(Constants.UnsetDeviceInformation, presenter.ViewModel.ConnectedDeviceName);
        // Index 1 because index 0 holds the success notification from Connected.
        var notification = host.Notifications[1];
        Assert.Equal((NotificationType.Error, Resources.ConnectionCannotBeEstablished, "refused"),
            (notification.Type, notification.Title, notification.Message));
    }

    [AvaloniaFact]
    public async Task Reset_forgets_every_component()
    {
        using var host = new TestHost();
        await host.Open("10.0.0.5", "502");

        Assert.IsType<SuccessfulResult>(await host.Command(new ResetCommand { Header = host.Header }));

        // After Reset the document lookup throws, while a command for the forgotten Id is answered
        // with SystemErrorResult instead.
        await Assert.ThrowsAsync<InvalidOperationException>(host.Document);
        Assert.IsType<SystemErrorResult>(await host.Command(
            new RollbackComponentChangesCommand { ComponentUId = host.Id, Header = host.Header }));
    }

    [AvaloniaFact]
    public async Task Verify_answers_success()
    {
        using var host = new TestHost();

        // Verify carries no component Id and is still expected to succeed.
        Assert.IsType<SuccessfulResult>(await host.Command(new VerifyComponentCommand { Header = host.Header }));
    }

    /// <summary>
    /// DeviceIpAddress differs from IpAddress, so the tests can tell the device's own address from
    /// the tab's target address.
    /// </summary>
    internal static DeviceConnectedEvent Connected() => new()
    {
        IpAddress = "127.0.0.1", Port = "8383", DeviceIpAddress = "127.0.0.2", DeviceName = "PLC-1",
        DeviceModel = "M200", DeviceModification = "A", DeviceVersion = "1.2.3",
        IsAutorunMode = true, IsApplicationRunning = false
    };

    /// <summary>
    /// All whitespace is dropped, including any inside string values; the values compared here
    /// contain none.
    /// </summary>
    internal static string Compact(string json) => string.Concat(json.Where(c => !char.IsWhiteSpace(c)));

    private sealed class BindingErrors : ILogSink
    {
        public List<string> Errors { get; } = [];

        /// <summary>
        /// Only Binding-area messages at Warning level or above reach Log.
        /// </summary>
        public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area == LogArea.Binding;

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
            Errors.Add(messageTemplate);

        /// <summary>
        /// Values are appended so the FallbackValue filter can match text in the arguments as well
        /// as in the template.
        /// </summary>
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] values) =>
            Errors.Add(messageTemplate + " " + string.Join(", ", values));
    }
}
