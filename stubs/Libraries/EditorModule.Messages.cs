// Stand-in for the host editor's command and event messages (EditorModule.Messages); not this project's code.
using EditorModule.MessageSystem;
using UniformResourceName;

namespace EditorModule.Messages.Commands
{
    public sealed class ResetCommand : ReturnAddressCommand;

    public sealed class VerifyComponentCommand : ReturnAddressCommand;

    public sealed class SaveComponentCommand : ReturnAddressCommand
    {
        public Guid ComponentUId { get; init; }
    }

    public sealed class OpenComponentFromFileCommand : ReturnAddressCommand
    {
        public Guid ComponentUId { get; init; }
        public string[] FileNames { get; init; } = [];
    }

    public sealed class CreateComponentByFileNamesCommand : ReturnAddressCommand
    {
        public Guid ComponentUId { get; init; }
        public string[] FileNames { get; init; } = [];
    }

    /// <summary>The host may send it without a header, and then expects no answer.</summary>
    public sealed class RollbackComponentChangesCommand : Command
    {
        public Guid ComponentUId { get; init; }
        public Header? Header { get; init; }
    }

    public sealed class ApplyConnectionSettingsCommand : Command
    {
        public Guid ConnectionSettingsComponentUId { get; init; }
    }
}

namespace EditorModule.Messages.Events
{
    /// <summary>An event about the connection made with these settings.</summary>
    public abstract class DeviceConnectionEvent
    {
        public string Login { get; init; } = string.Empty;
        public string Password { get; init; } = string.Empty;
        public string IpAddress { get; init; } = string.Empty;
        public string Port { get; init; } = string.Empty;
    }

    /// <summary>Raised by a plug-in to ask the host to connect.</summary>
    public sealed class ConnectionStartedEvent : DeviceConnectionEvent
    {
        public required Urn SenderPluginUrn { get; init; }
    }

    /// <summary>Raised by a plug-in to ask the host to disconnect.</summary>
    public sealed class BreakConnectionStartedEvent
    {
        public required Urn SenderPluginUrn { get; init; }
    }

    public sealed class DeviceConnectedEvent : DeviceConnectionEvent
    {
        public string DeviceIpAddress { get; init; } = string.Empty;
        public string DeviceName { get; init; } = string.Empty;
        public string DeviceModel { get; init; } = string.Empty;
        public string DeviceModification { get; init; } = string.Empty;
        public string DeviceVersion { get; init; } = string.Empty;
        public bool IsAutorunMode { get; init; }
        public bool? IsApplicationRunning { get; init; }
    }

    public sealed class DeviceDisconnectedEvent : DeviceConnectionEvent;

    public abstract class DeviceFailureEvent : DeviceConnectionEvent
    {
        public string ErrorMessage { get; init; } = string.Empty;
    }

    public sealed class StartPollingFailedEvent : DeviceFailureEvent;

    public sealed class DeviceConnectionLostEvent : DeviceFailureEvent;
}
