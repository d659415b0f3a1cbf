/*
 * Handles settings messages for connection-settings components, mapping each component's id to a
 * JSON file that holds an address and a port. Initialize and DeserializeFromFile register that
 * file and write a default one when needed. Serialize and the Deserialize request then work only
 * with the registered path, and Reset forgets every mapping. Results go back to the message's
 * sender, and failures go to the error handler or the header's return channel.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using ConnectionSettings.Infrastructure.StoreModels;
using static FunctionalProgramming.Prelude;

namespace ConnectionSettings.Infrastructure;

internal sealed class Serializer : BaseReplyAgent<ISerializerMessage>
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IFileSystemService _fileSystemService;
    /// <summary>
    /// Maps a component id to its settings file path; Initialize and DeserializeFromFile fill it,
    /// Serialize and Deserialize read it, and Reset empties it.
    /// </summary>
    private readonly Dictionary<Guid, string> _savedSettings = [];

    /// <summary>
    /// Reading accepts trailing commas, and writing is indented; allowing all Unicode ranges keeps
    /// non-ASCII text unescaped.
    /// </summary>
    private readonly JsonSerializerOptions _options = new()
    {
        AllowTrailingCommas = true,
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    public Serializer(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IFileSystemService fileSystemService) : base(errorHandler, null, logAgent)
    {
        _errorHandler = errorHandler;
        _fileSystemService = fileSystemService;
        RegisterHandler<Initialize>(Handle);
        RegisterHandler<DeserializeFromFile>(Handle);
        RegisterAskHandler<Deserialize, Option<DeserializeResult>>(Handle);
        RegisterHandler<Serialize>(Handle);
        RegisterHandler<Reset>(Handle);
    }

    private Task<Option<DeserializeResult>> Handle(Deserialize c)
    {
        // Looks up the component's registered path, reads and parses that file, and wraps its
        // address and port in Some as the reply.
        return Task.CompletedTask
            .Then(() => _savedSettings.GetValueOrNone(c.ConnectionSettingsComponentUId).Unwrap())
            .Then(ReadAndDeserializeSettingsAsync)
            .Then<SettingsStoreModel, Option<DeserializeResult>>((settings) =>
                Some(new DeserializeResult(settings.IpAddress, settings.Port)));
    }

    private Task Handle(DeserializeFromFile c)
    {
        // If reading fails, a default file is written at the same path, and any error from that
        // write goes to the error handler. The path is then registered for the component, and the
        // sender gets either a success with the address and port or a failure carrying the
        // exception.
        return TryCatch(() => ReadAndDeserializeSettingsAsync(c.FileName))
                .OnFailure(_=> TryCatch(() => CreateNewConnectionSettingsFile(c.FileName)).MatchError((ex)=>
                    _errorHandler.Send(ex)))
                .Finally(()=> _savedSettings[c.ConnectionSettingsComponentUId] = c.FileName)
                .Match((settings) => c.Sender.Send(DeserializeFromFileResult.AsSuccess(
                    c.Header, settings.IpAddress, settings.Port, c.ConnectionSettingsComponentUId)),
                    ex =>  c.Sender.Send(DeserializeFromFileResult.AsFailure(
                        c.Header, ex, c.ConnectionSettingsComponentUId)));
    }

    private Task Handle(Initialize c)
    {
        return TryCatch(async () =>
        {
            // An existing file at this path is overwritten with an empty address and port, because
            // the write opens it with FileMode.Create.
            var filePath = await CreateNewConnectionSettingsFile(c.FileName);
            _savedSettings[c.ComponentUId] = filePath;
            return filePath;
        })
        .Match((filePath) 
                => c.Sender?.Send(new InitializeResult(
                    c.Header,
                    c.ComponentUId,
                    filePath)) ?? Task.CompletedTask,
            async (ex) =>
        {
            // With the mapping gone, a later Serialize for this component finds no path and
            // reports an error.
            _savedSettings.Remove(c.ComponentUId);
            await c.Header.ReturnChannel.Send(new SystemErrorResult(ex));
        });
    }

    private Task Handle(Serialize c)
    {
        return TryCatch(() =>
        {
            // A component with no registered path throws InvalidOperationException, which is
            // reported as a SystemErrorResult; when Sender is null, no success message is sent.
            return _savedSettings.GetValueOrDefault(c.ComponentUId).AsOption().Match(
                 existingFilePath => SaveSettingsToFileAsync(existingFilePath,
                     new SettingsStoreModel
                     {
                         IpAddress = c.IpAddress,
                         Port = c.Port
                     })
                , () => throw new InvalidOperationException());
        }).Match((_) => c.Sender?.Send(new SerializeResult(c.Header, c.ComponentUId)) ?? Task.CompletedTask,
            (ex) => c.Header.ReturnChannel.Send(new SystemErrorResult(ex)));
    }

    private void Handle(Reset c)
    {
        _savedSettings.Clear();
    }
    private Task SaveSettingsToFileAsync(string filePath, SettingsStoreModel storeModel)
    {
        return _fileSystemService.WriteFile(fileStream 
            => JsonSerializer.SerializeAsync(fileStream, storeModel, _options), filePath);
    }
    private async Task<SettingsStoreModel> ReadAndDeserializeSettingsAsync(string filePath)
    {
        var content = await _fileSystemService.ReadFile(filePath);

        // A JSON null literal deserializes to null and is turned into an exception here.
        return JsonSerializer.Deserialize<SettingsStoreModel>(content, _options) 
               ?? throw new InvalidOperationException();
    }
    
    private async Task<string> CreateNewConnectionSettingsFile(string fileName)
    {
        // The parent folder is created first; GetDirectoryName returns null for a root path, which
        // throws.
        _fileSystemService.CreateDirectoryIfNotExist(Path.GetDirectoryName(fileName) 
                                                     ?? throw new InvalidOperationException());
        await SaveSettingsToFileAsync(fileName, new SettingsStoreModel());
        return fileName;
    }
}
