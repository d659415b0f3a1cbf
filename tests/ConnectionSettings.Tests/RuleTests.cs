/*
 * Checks the connection-settings plug-in at its edges: wrong file counts, unreadable or unwritable
 * files, an unknown component, a failure with no return channel, events for another address, input
 * validation, status converters and keyboard focus. The workflow tests run on Avalonia's headless
 * UI thread and drive the plug-in through a TestHost, which delivers commands and events and gives
 * back the answer, the recorded errors and the opened tab. The plain xUnit theories call
 * ConnectionSettingsViewModel.Validate, or a converter through the local Convert helper, with no
 * window or host.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure;
using ConnectionSettings.Infrastructure.Adapters.Converters;
using ConnectionSettings.Infrastructure.Adapters.ViewModels;
using ConnectionSettings.Infrastructure.Details;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Tests;

/// <summary>The validation, status display and error paths that the workflows rest on.</summary>
public sealed class RuleTests
{
    /// <summary>
    /// Both rows break the one-file rule: a new component with no file, and an open with two
    /// entries. Each must answer a SystemErrorResult wrapping InvalidOperationException, and
    /// host.Document must throw the same type, so no tab was made.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(false, 0)]
    [InlineData(true, 2)]
    public async Task New_and_open_take_exactly_one_file(bool open, int fileCount)
    {
        using var host = new TestHost();
        // For two entries the same path is repeated, so the rejection rests on the count alone.
        var files = Enumerable.Repeat(host.File, fileCount).ToArray();

        var answer = await host.Command(open
            ? new OpenComponentFromFileCommand { ComponentUId = host.Id, FileNames = files, Header = host.Header }
            : new CreateComponentByFileNamesCommand { ComponentUId = host.Id, FileNames = files, Header = host.Header });

        Assert.IsType<InvalidOperationException>(Assert.IsType<SystemErrorResult>(answer).Exception);
        await Assert.ThrowsAsync<InvalidOperationException>(host.Document);
    }

    [AvaloniaFact]
    public async Task Opening_an_unreadable_file_writes_the_default_one_and_opens_an_empty_tab_with_the_error()
    {
        using var host = new TestHost();
        // Content that is not JSON makes the open fail, yet the file must then hold an empty
        // IpAddress and Port, compared through WorkflowTests.Compact, and a tab must still open
        // with an empty address.
        File.WriteAllText(host.File, "not json");

        var answer = await host.Command(new OpenComponentFromFileCommand
        {
            ComponentUId = host.Id, FileNames = [host.File], Header = host.Header
        });

        Assert.IsType<SystemErrorResult>(answer);
        Assert.Equal("{\"IpAddress\":\"\",\"Port\":\"\"}", WorkflowTests.Compact(File.ReadAllText(host.File)));
        Assert.Equal("", (await host.Document()).ViewModel.IpAddress);
    }

    [AvaloniaFact]
    public async Task New_answers_an_error_when_the_file_cannot_be_written()
    {
        using var host = new TestHost();
        // With host.File an ordinary file, a target path below it cannot be created because its
        // parent is a file, so writing the new component fails.
        File.WriteAllText(host.File, "");

        var answer = await host.Command(new CreateComponentByFileNamesCommand
        {
            ComponentUId = host.Id, FileNames = [Path.Combine(host.File, "under-a-file.json")], Header = host.Header
        });

        Assert.IsType<SystemErrorResult>(answer);
    }

    [AvaloniaFact]
    public async Task Serialize_for_a_component_with_no_file_answers_an_error()
    {
        using var host = new TestHost();
        // The serializer is built on its own around the test host; the fresh Guid belongs to no
        // opened component, and the answer is read back through host.Answer.
        var serializer = new Serializer(host, host, new FileSystemService());

        await serializer.Send(new Serialize(host.Header, Guid.NewGuid(), "127.0.0.1", "8383", null));

        Assert.IsType<InvalidOperationException>(Assert.IsType<SystemErrorResult>(await host.Answer()).Exception);
    }

    [AvaloniaFact]
    public async Task Rollback_without_a_return_channel_reports_a_failure_to_the_error_handler()
    {
        using var host = new TestHost();
        var presenter = await host.Open("10.0.0.5", "502");
        // Deleting the file makes the rollback's reload fail. With no Header the command has no
        // return channel, so the test waits until host.Errors holds two FileNotFoundException
        // entries, then checks the tab kept its address.
        File.Delete(host.File);

        await host.Deliver(new RollbackComponentChangesCommand { ComponentUId = host.Id });

        await TestHost.Eventually(() => host.Errors.OfType<FileNotFoundException>().Count() == 2);
        Assert.Equal("10.0.0.5", presenter.ViewModel.IpAddress);
    }

    [AvaloniaFact]
    public async Task A_device_event_that_matches_no_tab_changes_nothing()
    {
        using var host = new TestHost();
        var presenter = await host.Open("127.0.0.1", "8383");

        // Port 8384 differs from the tab's 8383, so the device name must stay
        // Constants.UnsetDeviceInformation; the later failure event does match, and the
        // ConnectionError it sets shows the tab reacts to its own address and port.
        await host.Deliver(new DeviceConnectedEvent { IpAddress = "127.0.0.1", Port = "8384", DeviceName = "PLC-1" });
        await host.Deliver(new StartPollingFailedEvent { IpAddress = "127.0.0.1", Port = "8383" });

        await TestHost.Eventually(() => presenter.ViewModel.ConnectionStatus == ConnectionStatus.ConnectionError);
        Assert.Equal(Constants.UnsetDeviceInformation, presenter.ViewModel.ConnectedDeviceName);
    }

    [Theory]
    [InlineData("192.168.0.10", "1", true, true)]
    [InlineData("255.255.255.255", "65535", true, true)]
    [InlineData("0.0.0.0", "0", true, false)]
    [InlineData("256.1.1.1", "65536", false, false)]
    [InlineData("1.2.3", "-1", false, false)]
    [InlineData("1.2.3.4.5", " 80", false, false)]
    [InlineData("1.2.3.a", "8o", false, false)]
    [InlineData("", "", false, false)]
    public void Validate_accepts_four_numbers_to_255_and_a_port_from_1_to_65535(
        string ipAddress, string port, bool ipAddressValid, bool portValid)
    {
        var viewModel = new ConnectionSettingsViewModel { IpAddress = ipAddress, Port = port };

        viewModel.Validate();

        Assert.Equal(ipAddressValid ? null : Resources.InvalidIpAddress, viewModel.IpAddressErrorMessage);
        Assert.Equal(portValid ? null : Resources.InvalidPort, viewModel.PortErrorMessage);
    }

    /// <summary>
    /// The converter answers whether a status goes with the given style class; NotConnected and
    /// Pending both map to Default.
    /// </summary>
    [Theory]
    [InlineData(ConnectionStatus.NotConnected, "Default", true)]
    [InlineData(ConnectionStatus.Pending, "Default", true)]
    [InlineData(ConnectionStatus.Connected, "Connected", true)]
    [InlineData(ConnectionStatus.ConnectionError, "ConnectionError", true)]
    [InlineData(ConnectionStatus.Connected, "Default", false)]
    [InlineData(ConnectionStatus.ConnectionError, "Connected", false)]
    public void Connection_status_style_class(ConnectionStatus status, string styleClass, bool expected) =>
        Assert.Equal(expected, Convert(new ConnectionStatusToStyleClassConverter(), status, styleClass));

    [Theory]
    [InlineData(ApplicationStatus.Default, "Default", true)]
    [InlineData(ApplicationStatus.Running, "Running", true)]
    [InlineData(ApplicationStatus.NotRunning, "NotRunning", true)]
    [InlineData(ApplicationStatus.NotRunning, "Running", false)]
    public void Application_status_style_class(ApplicationStatus status, string styleClass, bool expected) =>
        Assert.Equal(expected, Convert(new ApplicationStatusToStyleClassConverter(), status, styleClass));

    /// <summary>
    /// Inputs are editable only for NotConnected and ConnectionError; the button reads Disconnect
    /// only while Connected, Pending included among the Connect cases.
    /// </summary>
    [Theory]
    [InlineData(ConnectionStatus.NotConnected, true, false)]
    [InlineData(ConnectionStatus.Pending, false, false)]
    [InlineData(ConnectionStatus.Connected, false, true)]
    [InlineData(ConnectionStatus.ConnectionError, true, false)]
    public void Inputs_are_enabled_and_the_button_disconnects_by_status(
        ConnectionStatus status, bool inputsEnabled, bool buttonDisconnects)
    {
        Assert.Equal(inputsEnabled, Convert(new ConnectionStatusToIsEnableConverter(), status));
        Assert.Equal(buttonDisconnects ? Resources.Disconnect : Resources.Connect,
            Convert(new ConnectionStatusToButtonContentConverter(), status));
    }

    [Theory]
    [InlineData(ConnectionStatus.NotConnected, 0)]
    [InlineData(ConnectionStatus.Pending, 1)]
    [InlineData(ConnectionStatus.Connected, 2)]
    [InlineData(ConnectionStatus.ConnectionError, 3)]
    public void Device_image_by_status(ConnectionStatus status, int image)
    {
        // Four separate instances let Assert.Same catch a status mapped to the wrong image, since
        // the converter must return the very object set on its property.
        IImage[] images = [new DrawingImage(), new DrawingImage(), new DrawingImage(), new DrawingImage()];
        var converter = new ConnectionStatusToImageConverter
        {
            DefaultImageSource = images[0], ConnectionStartedImageSource = images[1],
            ConnectedDeviceImageSource = images[2], ConnectionFailedImageSource = images[3]
        };

        Assert.Same(images[image], Convert(converter, status));
    }

    [AvaloniaFact]
    public async Task Enter_in_a_text_box_moves_the_focus_to_the_connect_button_so_the_edit_runs_first()
    {
        using var host = new TestHost();
        // The tab opens with an empty address, so an address error or an unchanged title after
        // Enter would mean the typed text never reached the view model.
        var presenter = await host.Open("", "8383");
        var window = new Window { Content = presenter, ContentTemplate = host.Plugin.ViewTemplate };
        window.Show();
        var ipAddressBox = window.GetVisualDescendants().OfType<TextBox>().Single(box => box.PlaceholderText == "192.168.0.10");
        ipAddressBox.Focus();
        ipAddressBox.Text = "127.0.0.1";

        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);

        Assert.Equal("ConnectButton", Assert.IsType<Button>(window.FocusManager?.GetFocusedElement()).Name);
        Assert.Null(presenter.ViewModel.IpAddressErrorMessage);
        Assert.Equal(Resources.DocumentTitle + "*", presenter.Title);
        window.Close();
    }

    /// <summary>
    /// Passes object as the target type and the invariant culture; the parameter stays null for
    /// converters that take none.
    /// </summary>
    private static object? Convert(Avalonia.Data.Converters.IValueConverter converter, object value, string? parameter = null) =>
        converter.Convert(value, typeof(object), parameter, System.Globalization.CultureInfo.InvariantCulture);
}
