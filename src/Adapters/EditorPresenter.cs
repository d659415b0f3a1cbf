/*
 * Presents one connection settings tab. It holds the view model and gives the view edit and
 * connect commands. It also runs its own message agent, so that the services' messages update the
 * view model on the synchronization context that was current at construction. Every edit
 * revalidates and refreshes the title star. The star marks the tab as modified whenever the view
 * model's hash code differs from the one recorded at construction, on MarkAsSaved or on
 * UpdateConnectionSettings. Connecting hands the entered values, their validity flags and this
 * presenter to the apply service, while disconnecting raises an event instead.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls.Notifications;
using AgentModel;
using AgentModel.Contract;
using CommunityToolkit.Mvvm.Input;
using UniformResourceName;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Adapters.ViewModels;
using ConnectionSettings.Infrastructure.Properties;
using FunctionalProgramming;
using EditorModule.MessageSystem;
using EditorModule.Messages.Events;

namespace ConnectionSettings.Infrastructure.Adapters
{
    /// <summary>
    /// Representation of the view model in the layout
    /// </summary>
    public class EditorPresenter : TabDocument, IReplyAgent<IEditorPresenterMessage>
    {
        /// <summary>
        /// Appended to Title while IsModified is true, and UpdateTitle adds or strips exactly one.
        /// </summary>
        private const char EditStar = '*';
        private readonly IReplyAgent<IEditorPresenterMessage> _self;
        private readonly IAgent<Exception> _errorHandler;
        private readonly IEventHandler _eventHandler;
        private readonly IApplyConnectionSettingsService _applyConnectionSettingsService;
        /// <summary>
        /// Hash code of ViewModel at the last clean point. IsModified compares against it, so any
        /// change that alters ViewModel.GetHashCode marks the tab as edited.
        /// </summary>
        private int _initModification;

        public UserControlRegistrator NotifyMessage { get; }

        public EditorPresenter(
            Guid uniqueId,
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logger,
            IEventHandler eventHandler,
            ConnectionSettingsViewModel viewModel,
            IApplyConnectionSettingsService applyConnectionSettingsService)
            : base(uniqueId)
        {
            // The view attaches its notification display here, and Show calls made before that are
            // dropped.
            NotifyMessage = new UserControlRegistrator();
            DocumentUrn = Urn.FromNss(Application.Constants.PluginName);
            _errorHandler = errorHandler;
            _eventHandler = eventHandler;
            ViewModel = viewModel;
            _applyConnectionSettingsService = applyConnectionSettingsService;

            // The handlers registered at the end of the constructor go into this registrator,
            // which the agent uses for both Send and Ask dispatch.
            var registrator = new MessageRegistrator(Agent.NameFromType<EditorPresenter>());
            // The scheduler is captured from the context that is current now, so every handler
            // below touches ViewModel on that context.
            _self = Agent.Start<IEditorPresenterMessage>(
                Agent.NameFromType(this),
                registrator.Handle,
                registrator.HandleAsk,
                errorHandler.Send,
                logger.Send,
                TaskScheduler.FromCurrentSynchronizationContext());

            // All four edit commands share OnEdit, because any field change needs the same
            // revalidation and title refresh.
            EditIpAddressCommand = new RelayCommand(OnEdit);
            EditPortCommand = new RelayCommand(OnEdit);
            EditLoginCommand = new RelayCommand(OnEdit);
            EditPasswordCommand = new RelayCommand(OnEdit);
            // The view passes the view model as the command parameter, and a null parameter is
            // rejected inside OnConnect.
            ConnectCommand = new AsyncRelayCommand<ConnectionSettingsViewModel>(OnConnect);

            // Recorded only after ViewModel is assigned, so a new tab starts out unmodified.
            _initModification = ViewModel.GetHashCode();

            registrator.RegisterHandler<MarkAsSaved>(Handle);
            registrator.RegisterHandler<UpdateDeviceInformation>(Handle);
            registrator.RegisterHandler<UpdateConnectionStatus>(Handle);
            registrator.RegisterHandler<ResetDeviceInformation>(Handle);
            registrator.RegisterHandler<ShowNotification>(Handle);
            registrator.RegisterHandler<UpdateConnectionSettings>(Handle);
            registrator.RegisterHandler<UpdateConnectionSettingsErrors>(Handle);
            registrator.RegisterHandler<UpdateDeviceIpAddress>(Handle);
            registrator.RegisterAskHandler<GetCurrentSettings, GetCurrentSettingsResult>(Handle);
        }

        public ConnectionSettingsViewModel ViewModel { get; init; }
        public IRelayCommand EditIpAddressCommand { get; }
        public IRelayCommand EditPortCommand { get; }
        public IRelayCommand EditLoginCommand { get; }
        public IRelayCommand EditPasswordCommand { get; }
        public System.Windows.Input.ICommand ConnectCommand { get; }

        private void OnEdit()
        {
            // Revalidates first, then re-evaluates the star, since the edit may have changed the
            // view model's hash code.
            ViewModel.Validate();
            UpdateTitle();
        }

        /// <summary>
        /// An exception, such as the one for a null parameter, is passed through MatchError to the
        /// error handler instead of escaping the command.
        /// </summary>
        private Task OnConnect(ConnectionSettingsViewModel viewModel) =>
            Prelude.TryCatch(() =>
            {
                if (viewModel == null)
                    throw new InvalidOperationException();
                
                // The command toggles by state. Pending ignores further clicks, Connected requests
                // a disconnect through BreakConnectionStartedEvent, and NotConnected or any other
                // state starts a connect.
                switch (viewModel.ConnectionStatus)
                {
                    case ConnectionStatus.Pending:
                        return;
                    case ConnectionStatus.Connected:
                        _eventHandler.Send(new BreakConnectionStartedEvent
                        {
                            SenderPluginUrn = Urn.FromNss(Application.Constants.PluginName)
                        });
                        break;
                    default:
                        // Setting Pending before calling the service makes repeated clicks return
                        // early until UpdateConnectionStatus or ResetDeviceInformation replaces
                        // the status.
                        viewModel.ConnectionStatus = ConnectionStatus.Pending;
                        // Shows the target address in the device panel at once;
                        // UpdateDeviceIpAddress or ResetDeviceInformation overwrite it later.
                        viewModel.ConnectedDeviceIpAddress = viewModel.IpAddress;
                        // Each value travels with a flag that is true only when its error message
                        // is null or empty. For example, a port whose PortErrorMessage is "" is
                        // sent as valid, and one with any text is sent as invalid.
                        _applyConnectionSettingsService.Apply(
                            UniqueId,
                            new SettingsData(ViewModel.IpAddress, string.IsNullOrEmpty(ViewModel.IpAddressErrorMessage)),
                            new SettingsData(ViewModel.Port, string.IsNullOrEmpty(ViewModel.PortErrorMessage)),
                            viewModel.Login,
                            viewModel.Password,
                            this);
                        break;
                }
            }).MatchError(_errorHandler.Send);

        private void Handle(MarkAsSaved _)
        {
            // Saving makes the current state the new baseline, so the star is removed.
            _initModification = ViewModel.GetHashCode();
            UpdateTitle();
        }

        private void Handle(UpdateDeviceInformation message)
        {
            ViewModel.ConnectedDeviceFirmwareVersion = message.DeviceVersion;
            ViewModel.ConnectedDeviceModel = message.DeviceModel;
            ViewModel.ConnectedDeviceModification = message.DeviceModification;
            ViewModel.ConnectedDeviceName = message.DeviceName;
        }

        private void Handle(UpdateConnectionSettings message)
        {
            ViewModel.IpAddress = message.IpAddress;
            ViewModel.Port = message.Port;
            // The loaded values become the baseline before validation and the title refresh, so a
            // freshly loaded document is not shown as edited.
            _initModification = ViewModel.GetHashCode();
            ViewModel.Validate();
            UpdateTitle();
        }

        private void Handle(UpdateConnectionSettingsErrors message)
        {
            // Only non-null messages overwrite a field, so a null keeps the current error. An
            // empty string replaces it and counts as no error in OnConnect and GetCurrentSettings.
            if (message.IpAddressErrorMessage != null)
                ViewModel.IpAddressErrorMessage = message.IpAddressErrorMessage;
            if(message.PortErrorMessage != null)
                ViewModel.PortErrorMessage = message.PortErrorMessage;
            if(message.LoginErrorMessage != null)
                ViewModel.LoginErrorMessage = message.LoginErrorMessage;
            if(message.PasswordErrorMessage != null)
                ViewModel.PasswordErrorMessage = message.PasswordErrorMessage;
        }

        private void Handle(UpdateConnectionStatus message)
        {
            ViewModel.AutoRun = message.IsAutorunMode;
            ViewModel.ConnectionStatus = message.ConnectionStatus;
            // Autorun is enabled only while Connected, so Pending and NotConnected disable it.
            ViewModel.IsAutoRunEnabled = ViewModel.ConnectionStatus == ConnectionStatus.Connected;
            // IsApplicationRunning is matched as a nullable bool: true gives Running, false gives
            // NotRunning and null falls to Default.
            ViewModel.ApplicationStatus = message.IsApplicationRunning switch 
            {
                true => ApplicationStatus.Running,
                false => ApplicationStatus.NotRunning,
                _ => ApplicationStatus.Default
            };
        }

        private void Handle(UpdateDeviceIpAddress message) =>
            ViewModel.ConnectedDeviceIpAddress = message.DeviceIpAddress;

        private void Handle(ResetDeviceInformation _)
        {
            // Returns the panel to its disconnected state: every device field shows the unset
            // marker, the status is NotConnected, and autorun is off and disabled.
            ViewModel.ConnectedDeviceIpAddress = Constants.UnsetDeviceInformation;
            ViewModel.ConnectedDeviceFirmwareVersion = Constants.UnsetDeviceInformation;
            ViewModel.ConnectedDeviceModel = Constants.UnsetDeviceInformation;
            ViewModel.ConnectedDeviceModification = Constants.UnsetDeviceInformation;
            ViewModel.ConnectedDeviceName = Constants.UnsetDeviceInformation;
            ViewModel.ConnectionStatus = ConnectionStatus.NotConnected;
            ViewModel.ApplicationStatus = ApplicationStatus.Default;
            ViewModel.AutoRun = false;
            ViewModel.IsAutoRunEnabled = false;
        }

        private void Handle(ShowNotification message)
        {
            if (message.IsFailure)
            {
                // Errors get TimeSpan.Zero as their expiration, which keeps an Avalonia
                // notification open until it is dismissed; the success notice uses the default
                // expiration.
                NotifyMessage.Show(new Notification(
                    message.ErrorTitle,
                    message.ErrorMessage,
                    NotificationType.Error,
                    TimeSpan.Zero));
            }
            else
            {
                NotifyMessage.Show(new Notification(
                    Resources.ConnectionEstablished,
                    string.Empty,
                    NotificationType.Success));
            }
        }

        /// <summary>
        /// Answers an Ask with the same values and validity rule as OnConnect, plus the connection
        /// status and this presenter.
        /// </summary>
        private GetCurrentSettingsResult Handle(GetCurrentSettings _) =>
            new GetCurrentSettingsResult(
                ViewModel.Login,
                ViewModel.Password,
                new SettingsData(ViewModel.IpAddress, string.IsNullOrEmpty(ViewModel.IpAddressErrorMessage)),
                new SettingsData(ViewModel.Port, string.IsNullOrEmpty(ViewModel.PortErrorMessage)),
                ViewModel.ConnectionStatus,
                this);

        /// <summary>
        /// Add/remove * to/after the title.
        /// Call when changing the title name or IsModify state!
        /// </summary>
        private void UpdateTitle()
        {
            // Checking for an existing star keeps repeated calls from stacking stars. For example,
            // "Settings*" stays "Settings*" while modified and becomes "Settings" once clean.
            var hasEditStar = Title.EndsWith(EditStar);
            if (IsModified())
            {
                if (!hasEditStar)
                    Title += EditStar;
            }
            else
            {
                if (hasEditStar)
                    Title = Title.Substring(0, Title.Length - 1);
            }
        }

        /// <summary>
        /// These agent members forward to the internal agent, so messages sent to the presenter are
        /// handled on its captured context.
        /// </summary>
        public Task Send(IEditorPresenterMessage message) => _self.Send(message);
        public Task<TResult> Ask<TResult>(IEditorPresenterMessage message) => 
            _self.Ask<TResult>(message);
        public StopWaiting Stop() => _self.Stop();
        public string Name => _self.Name;

        /// <summary>
        /// Equal hash codes are the only test, so the result depends on how
        /// ConnectionSettingsViewModel computes GetHashCode.
        /// </summary>
        public override bool IsModified() => _initModification != ViewModel.GetHashCode();

        public override Urn DocumentUrn { get; }
    }
}
