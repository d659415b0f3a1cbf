/*
 * The editor tab for one connection-settings component. It binds a view model to edit and connect
 * commands and runs its own agent, so that incoming messages update the view model: device
 * details, connection status, field errors, notifications and reloaded settings. Unsaved-changes
 * tracking compares the view model's current hash code with a baseline captured at construction,
 * on save and on settings reload. UpdateTitle turns that comparison into a trailing star on the
 * title. Connecting goes through the apply service, which is handed the current settings together
 * with the presenter itself.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Adapters.ViewModels;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using UniformResourceName;
using Notification = Avalonia.Controls.Notifications.Notification;

namespace ConnectionSettings.Infrastructure.Adapters;

public class EditorPresenter :
    TabDocument, IReplyAgent<IEditorPresenterMessage>
{
    /// <summary>
    /// Suffix kept on Title while the view model differs from its baseline.
    /// </summary>
    private const char EditStar = '*';

    /// <summary>
    /// Agent that owns this presenter's message queue. Send, Ask, Stop and Name all forward to it,
    /// and it dispatches to the Handle overloads registered in the constructor.
    /// </summary>
    private readonly IReplyAgent<IEditorPresenterMessage> _self;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IEventHandler _eventHandler;
    private readonly IApplyConnectionSettingsService _applyConnectionSettingsService;
    
    /// <summary>
    /// Hash code of the view model at the last baseline. Dirty tracking only works as far as
    /// ConnectionSettingsViewModel.GetHashCode changes with the edited values.
    /// </summary>
    private int _initModification;

    public UserControlRegistrator NotifyMessage { get; } = new();
    /// <summary>
    /// Hides the base ViewModel with the typed one; code holding the object as a TabDocument sees
    /// the base member instead.
    /// </summary>
    public new ConnectionSettingsViewModel ViewModel { get; init; }

    public IRelayCommand EditIpAddressCommand { get; }
    public IRelayCommand EditPortCommand { get; }
    public IRelayCommand EditLoginCommand { get; }
    public IRelayCommand EditPasswordCommand { get; }
    public ICommand ConnectCommand { get; }

    public EditorPresenter(
        Guid uniqueId,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logger,
        IEventHandler eventHandler,
        ConnectionSettingsViewModel viewModel,
        IApplyConnectionSettingsService applyConnectionSettingsService)
        : base(uniqueId)
    {
        DocumentUrn = Urn.FromNss(ConnectionSettings.Application.Constants.PluginName);
        _errorHandler = errorHandler;
        _eventHandler = eventHandler;
        ViewModel = viewModel;
        _applyConnectionSettingsService = applyConnectionSettingsService;
        var commandRegistrator = new MessageRegistrator(Agent.NameFromType<EditorPresenter>());
        // The scheduler is taken from the synchronization context current during construction, so
        // handlers run on that context. FromCurrentSynchronizationContext throws
        // InvalidOperationException when there is no current context.
        _self = Agent.Start(
            Agent.NameFromType(this),
            commandRegistrator.Handle,
            commandRegistrator.HandleAsk,
            errorHandler.Send,
            logger.Send,
            TaskScheduler.FromCurrentSynchronizationContext(),
            false);

        // All four field edit commands share OnEdit, which revalidates and then refreshes the
        // star.
        EditIpAddressCommand = new RelayCommand(OnEdit);
        EditPortCommand = new RelayCommand(OnEdit);
        EditLoginCommand = new RelayCommand(OnEdit);
        EditPasswordCommand = new RelayCommand(OnEdit);
        // The parameter is the view model passed from the view; OnConnect treats null as an error.
        ConnectCommand = new AsyncRelayCommand<ConnectionSettingsViewModel>(OnConnect);

        // Baseline taken once ViewModel is assigned, so a freshly opened tab starts unmodified.
        _initModification = ViewModel.GetHashCode();

        commandRegistrator.RegisterHandler<MarkAsSaved>(Handle);
        commandRegistrator.RegisterHandler<UpdateDeviceInformation>(Handle);
        commandRegistrator.RegisterHandler<UpdateConnectionStatus>(Handle);
        commandRegistrator.RegisterHandler<ResetDeviceInformation>(Handle);        
        commandRegistrator.RegisterHandler<ShowNotification>(Handle);
        commandRegistrator.RegisterHandler<UpdateConnectionSettings>(Handle);
        commandRegistrator.RegisterHandler<UpdateConnectionSettingsErrors>(Handle);
        commandRegistrator.RegisterHandler<UpdateDeviceIpAddress>(Handle);
        commandRegistrator.RegisterAskHandler<GetCurrentSettings, GetCurrentSettingsResult>(Handle);
    }

    private void OnEdit()
    {
        ViewModel.Validate();
        UpdateTitle();
    }

    /// <summary>
    /// Dispatches on the current status. A click while connecting is ignored, and a click while
    /// connected raises a disconnect-start event. Any other status marks the view model as
    /// connecting and hands the settings to the apply service. Exceptions, including the one for a
    /// null parameter, are caught by TryCatch rather than thrown into the command.
    /// </summary>
    private Task OnConnect(ConnectionSettingsViewModel? viewModel)
    {
        var result = Prelude.TryCatch(() =>
        {
            if (viewModel is null)
            {
                throw new InvalidOperationException();
            }

            switch (viewModel.ConnectionStatus)
            {
                case ConnectionStatus.Connecting:
                    return;
                case ConnectionStatus.Connected:
                    _eventHandler.Send(new BreakConnectionStartedEvent
                    {
                        SenderPluginUrn = Urn.FromNss(Constants.PluginName),
                    });
                    return;
                default:
                    // Status and shown device address are set before Apply, so the view reflects
                    // the attempt immediately.
                    viewModel.ConnectionStatus = ConnectionStatus.Connecting;
                    viewModel.ConnectedDeviceIpAddress = viewModel.IpAddress;
                    // IP address and port are read from this presenter's ViewModel, while login
                    // and password come from the command parameter. Each SettingsData flag is true
                    // when that field's error message is null or empty.
                    _applyConnectionSettingsService.Apply(
                        UniqueId,
                        new SettingsData(
                            ViewModel.IpAddress,
                            string.IsNullOrEmpty(ViewModel.IpAddressErrorMessage)),
                        new SettingsData(
                            ViewModel.Port, 
                            string.IsNullOrEmpty(ViewModel.PortErrorMessage)),
                        viewModel.Login,
                        viewModel.Password,
                        this);
                    break;
            }
        });

        // A caught exception is forwarded to the error handler, and the task from MatchError is
        // what the async command awaits.
        return result.MatchError(_errorHandler.Send);
    }

    /// <summary>
    /// Rebaselines on save, so IsModified turns false and UpdateTitle strips the star.
    /// </summary>
    private void Handle(MarkAsSaved c)
    {
        _initModification = ViewModel.GetHashCode();
        UpdateTitle();
    }

    private void Handle(UpdateDeviceInformation c)
    {
        ViewModel.ConnectedDeviceFirmwareVersion = c.DeviceVersion;
        ViewModel.ConnectedDeviceModel = c.DeviceModel;
        ViewModel.ConnectedDeviceModification = c.DeviceModification;
        ViewModel.ConnectedDeviceName = c.DeviceName;
    }

    /// <summary>
    /// Replaces all four fields and rebaselines before validating, so a reload is not counted as a
    /// user edit. Validate then fills the error messages for the new values.
    /// </summary>
    private void Handle(UpdateConnectionSettings c)
    {
        ViewModel.Login = c.Login;
        ViewModel.Password = c.Password;
        
        ViewModel.IpAddress = c.IpAddress;
        ViewModel.Port = c.Port;

        _initModification = ViewModel.GetHashCode();

        ViewModel.Validate();
        UpdateTitle();
    }

    /// <summary>
    /// Only non-null messages overwrite, so null keeps the current error. Clearing an error
    /// therefore needs an empty string, which the validity flags also treat as valid.
    /// </summary>
    private void Handle(UpdateConnectionSettingsErrors c)
    {
        if (c.IpAddressErrorMessage is not null)
        {
            ViewModel.IpAddressErrorMessage = c.IpAddressErrorMessage;
        }

        if (c.PortErrorMessage is not null)
        {
            ViewModel.PortErrorMessage = c.PortErrorMessage;
        }

        if (c.LoginErrorMessage is not null)
        {
            ViewModel.LoginErrorMessage = c.LoginErrorMessage;
        }

        if (c.PasswordErrorMessage is not null)
        {
            ViewModel.PasswordErrorMessage = c.PasswordErrorMessage;
        }
    }
    
    /// <summary>
    /// IsAutoRunEnabled follows the new status and is true only for Connected.
    /// </summary>
    private void Handle(UpdateConnectionStatus c)
    {
        ViewModel.AutoRun = c.IsAutorunMode;
        ViewModel.ConnectionStatus = c.ConnectionStatus;
        ViewModel.IsAutoRunEnabled = ViewModel.ConnectionStatus is ConnectionStatus.Connected;

        // The discard arm catches a null IsApplicationRunning, which maps to Default.
        ViewModel.ApplicationStatus = c.IsApplicationRunning switch
        {
            true => ApplicationStatus.Running,
            false => ApplicationStatus.NotRunning,
            _ => ApplicationStatus.Default,
        };
    }

    private void Handle(UpdateDeviceIpAddress c)
    {
        ViewModel.ConnectedDeviceIpAddress = c.DeviceIpAddress;
    }

    private void Handle(ResetDeviceInformation _)
    {
        ViewModel.ConnectedDeviceIpAddress = Constants.UnsetDeviceInformation;
        ViewModel.ConnectedDeviceFirmwareVersion = Constants.UnsetDeviceInformation;
        ViewModel.ConnectedDeviceModel = Constants.UnsetDeviceInformation;
        ViewModel.ConnectedDeviceModification = Constants.UnsetDeviceInformation;
        ViewModel.ConnectedDeviceName = Constants.UnsetDeviceInformation;
        ViewModel.ConnectionStatus = ConnectionStatus.Default;
        ViewModel.ApplicationStatus = Adapters.ViewModels.ApplicationStatus.Default;
        ViewModel.AutoRun = false;
        ViewModel.IsAutoRunEnabled = false;
    }

    /// <summary>
    /// Errors use a zero expiration, which Avalonia keeps open until dismissed. Success uses a
    /// fixed resource title with the default timeout. Either is dropped if no view has registered
    /// with NotifyMessage.
    /// </summary>
    private void Handle(ShowNotification c)
    {
        if (c.IsFailure)
        {
            NotifyMessage.Show(new Notification(c.ErrorTitle, c.ErrorMessage, NotificationType.Error, TimeSpan.Zero));
            return;
        }

        NotifyMessage.Show(new Notification(Resources.ConnectionEstablished, string.Empty, NotificationType.Success, null));
    }

    /// <summary>
    /// Snapshot for Ask requests, using the same validity rule as OnConnect and carrying the
    /// presenter itself.
    /// </summary>
    private GetCurrentSettingsResult Handle(GetCurrentSettings _) => new(
        ViewModel.Login,
        ViewModel.Password,
        new SettingsData(
            ViewModel.IpAddress,
            string.IsNullOrEmpty(ViewModel.IpAddressErrorMessage)),
        new SettingsData(
            ViewModel.Port, 
            string.IsNullOrEmpty(ViewModel.PortErrorMessage)),
        ViewModel.ConnectionStatus,
        this);

    /// <summary>
    /// Keeps at most one trailing star. For example, an edited "Settings" becomes "Settings*"; once
    /// the values hash back to the baseline, it returns to "Settings". A title that already ends
    /// with a star and is unmodified also loses that star.
    /// </summary>
    private void UpdateTitle()
    {
        var endsWithStar = Title.EndsWith(EditStar);

        if (IsModified())
        {
            if (!endsWithStar)
            {
                Title += EditStar;
            }
        }
        else
        {
            if (endsWithStar)
            {
                // The ^1 range drops exactly one trailing character, the star checked above.
                Title = Title[..^1];
            }
        }
    }

    /// <summary>
    /// These IReplyAgent members forward to the internal agent, so messages sent to the presenter
    /// run on its captured scheduler.
    /// </summary>
    public Task Send(IEditorPresenterMessage message) => _self.Send(message);
    public Task<TResult> Ask<TResult>(IEditorPresenterMessage message) => _self.Ask<TResult>(message);
    public StopWaiting Stop() => _self.Stop();
    public string Name => _self.Name;

    /// <summary>
    /// Hash comparison: distinct values with equal hashes read as unmodified.
    /// </summary>
    public override bool IsModified() => _initModification != ViewModel.GetHashCode();
    public override Urn DocumentUrn { get; }
}
