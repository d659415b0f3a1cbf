using AgentModel.Contract;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Application.Messages;

public interface ISerializerMessage;

/// <summary>Writes an empty settings file for a new component; the Sender gets an InitializeResult.</summary>
public sealed record Initialize(Header Header, Guid ComponentUId, string FileName, IAgent? Sender) : ISerializerMessage;

public sealed record InitializeResult(Header Header, Guid ComponentUId, string FilePath);

/// <summary>Reads a component's settings file; the Sender gets a DeserializeFromFileResult.</summary>
public sealed record DeserializeFromFile(Header Header, Guid ConnectionSettingsComponentUId, string FileName, IAgent Sender)
    : ISerializerMessage;

public sealed record DeserializeFromFileResult(
    Header Header,
    Guid ConnectionSettingsComponentUId,
    string IpAddress,
    string Port,
    Exception? Exception)
{
    public static DeserializeFromFileResult AsSuccess(Header header, string ipAddress, string port, Guid componentUId) =>
        new(header, componentUId, ipAddress, port, null);

    public static DeserializeFromFileResult AsFailure(Header header, Exception exception, Guid componentUId) =>
        new(header, componentUId, string.Empty, string.Empty, exception);
}

/// <summary>Asks for the saved settings of a component; the answer is an Option of DeserializeResult.</summary>
public sealed record Deserialize(Guid ConnectionSettingsComponentUId) : ISerializerMessage;

public sealed record DeserializeResult(string IpAddress, string Port);

public sealed record Serialize(Header Header, Guid ComponentUId, string IpAddress, string Port, IAgent? Sender)
    : ISerializerMessage;

public sealed record SerializeResult(Header Header, Guid ComponentUId);

/// <summary>Asks the save agent to write a component's current settings to its file.</summary>
public sealed record Save(Header Header, Guid ComponentUId);
