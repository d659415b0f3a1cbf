/*
 * Stores each component's connection settings in its own JSON file and answers agent messages
 * about them. A dictionary maps component Guids to file paths: Initialize and DeserializeFromFile
 * fill it, Serialize and Deserialize require an entry, and Reset empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using ConnectionSettings.Application.Messages;
using static FunctionalProgramming.Prelude;
using ConnectionSettings.Infrastructure.StoreModels;

namespace ConnectionSettings.Infrastructure
{
    internal sealed class Serializer : BaseReplyAgent<ISerializerMessage>
    {
        /// <summary>
        /// Registers a handler for each of the five message types; only Deserialize is an ask
        /// handler, and its returned DeserializeResult is the reply.
        /// </summary>
        public Serializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IFileSystemService fileSystemService) : base(errorHandler, logAgent: logAgent)
        {
            _errorHandler = errorHandler;
            _fileSystemService = fileSystemService;
            _savedSettings = [];
            RegisterHandler<Initialize>(Handle);
            RegisterHandler<DeserializeFromFile>(Handle);
            RegisterAskHandler<Deserialize, DeserializeResult>(Handle);
            RegisterHandler<Serialize>(Handle);
            RegisterHandler<Reset>(Handle);
        }

        /// <summary>
        /// Rereads the file on every call; if the component has no registered path,
        /// InvalidOperationException is thrown.
        /// </summary>
        private Task<DeserializeResult> Handle(Deserialize c)
        {
            Option<string> optionFilePath = _savedSettings.GetValueOrDefault(c.ConnectionSettingsComponentUId).AsOption();
            return optionFilePath.Match(
                async filePath => (await ReadAndDeserializeSettingsAsync(filePath)).AsOption().Match(
                    settings => new DeserializeResult(settings.Login, settings.Password,
                        settings.IpAddress, settings.Port),
                    () => throw new InvalidOperationException()),
                () => throw new InvalidOperationException()
            );
        }
        
        /// <summary>
        /// If reading fails, a new file of empty settings is attempted, and any error from that
        /// attempt goes to the error handler. The path is recorded in the Finally step, and the
        /// sender gets either the values read or the failure.
        /// </summary>
        private Task Handle(DeserializeFromFile c)
        {
            return TryCatch(() => ReadAndDeserializeSettingsAsync(c.FileName))
            .OnFailure(
                _ => TryCatch(() => CreateNewConnectionSettingsFile(c.FileName))
                    .MatchError(
                        ex => _errorHandler.Send(ex)))
            .Finally(() =>
            {
                _savedSettings[c.ConnectionSettingsComponentUId] = c.FileName;
            })
            .Match(
                settings => c.Sender.Send(
                    DeserializeFromFileResult.AsSuccess(c.Header, settings.Login, settings.Password,
                        settings.IpAddress, settings.Port, c.ConnectionSettingsComponentUId)), 
                ex => c.Sender.Send(
                DeserializeFromFileResult.AsFailure(c.Header, ex, c.ConnectionSettingsComponentUId)));
        }
        
        /// <summary>
        /// Writes a file of empty settings, creating its folder first, then records the path; with
        /// a null sender no InitializeResult is sent.
        /// </summary>
        private Task Handle(Initialize c)
        {
            return TryCatch(async () =>
            {
                var filePath = await CreateNewConnectionSettingsFile(c.FileName);
                _savedSettings[c.ComponentUId] = filePath; 
                return filePath;
            })
            .Match(
            filePath => c.Sender?
                .Send(new InitializeResult(c.Header, c.ComponentUId, filePath)) ?? Task.CompletedTask,
           async ex =>
            {
                // Drops the component's entry, including one left by an earlier Initialize or
                // DeserializeFromFile, before the error goes to the header's return channel.
                _savedSettings.Remove(c.ComponentUId);
                await c.Header.ReturnChannel.Send(new SystemErrorResult(ex));
            });
        }

        /// <summary>
        /// Overwrites the component's registered file with the message's four values; an
        /// unregistered component throws inside TryCatch and ends as a SystemErrorResult on the
        /// return channel.
        /// </summary>
        private Task Handle(Serialize c)
        {
            return TryCatch(() =>
            {
                Option<string> optionFilePath = _savedSettings.GetValueOrDefault(c.ComponentUId).AsOption();
                return optionFilePath.Match(
                existingFilePath => SaveSettingsToFileAsync(existingFilePath, new SettingsStoreModel()
                {
                    IpAddress = c.IpAddress,
                    Login = c.Login,
                    Password = c.Password,
                    Port = c.Port
                }),
                () => throw new InvalidOperationException());
            })
            .Match(
                _ => c.Sender?.Send(new SerializeResult(c.Header, c.ComponentUId)) ?? Task.CompletedTask,
                async ex =>
                {
                    await c.Header.ReturnChannel.Send(new SystemErrorResult(ex));
                }
            );
        }
        
        /// <summary>
        /// Forgets every registration without touching the files, so Serialize and Deserialize fail
        /// until a component registers again.
        /// </summary>
        private void Handle(Reset c)
        {
            _savedSettings.Clear();
        }

        /// <summary>
        /// The whole model is serialized straight into the stream of a file opened in create mode,
        /// which replaces earlier content.
        /// </summary>
        private Task SaveSettingsToFileAsync(string filePath, SettingsStoreModel storeModel)
        {
            return _fileSystemService
                .WriteFile(fileStream => 
                    JsonSerializer.SerializeAsync(fileStream, storeModel, _options), filePath);
        }

        /// <summary>
        /// A file holding only the JSON literal null deserializes to null and becomes
        /// InvalidOperationException; malformed JSON throws from the deserializer itself.
        /// </summary>
        private async Task<SettingsStoreModel> ReadAndDeserializeSettingsAsync(string filePath)
        {
            var text = await _fileSystemService.ReadFile(filePath);
            return JsonSerializer.Deserialize<SettingsStoreModel>(text, _options) 
                   ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Path.GetDirectoryName gives null for a root path, which throws here; for cfg/conn.json,
        /// the folder cfg is ensured and four empty strings are written.
        /// </summary>
        private async Task<string> CreateNewConnectionSettingsFile(string fileName)
        {
            _fileSystemService.CreateDirectoryIfNotExist(Path.GetDirectoryName(fileName)
                                            ?? throw new InvalidOperationException());

            await SaveSettingsToFileAsync(fileName, new SettingsStoreModel());
            return fileName;
        }

        private readonly IAgent<Exception> _errorHandler;
        private readonly IFileSystemService _fileSystemService;
        private readonly Dictionary<Guid, string> _savedSettings;

        /// <summary>
        /// Trailing commas are accepted on read, output is indented, and non-ASCII text is written
        /// as-is instead of as escape sequences.
        /// </summary>
        private readonly JsonSerializerOptions _options = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            WriteIndented = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
        };
    }
}
