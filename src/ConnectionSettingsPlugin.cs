/*
 * The plug-in's start. The host creates it on the UI thread with its error handler, log agent and
 * event handler, delivers its commands and events to MessageAdapter, asks DocumentFactory for the
 * tab documents, and shows them with ViewTemplate.
 */
using AgentModel.Contract;
using Avalonia.Controls.Templates;
using ConnectionSettings.Application;
using ConnectionSettings.Infrastructure.Adapters;
using ConnectionSettings.Infrastructure.Details;
using ConnectionSettings.Infrastructure.Details.Views;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Infrastructure;

public sealed class ConnectionSettingsPlugin
{
    public ConnectionSettingsPlugin(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IEventHandler eventHandler)
    {
        var serializer = new Serializer(errorHandler, logAgent, new FileSystemService());
        var applyConnectionSettingsService = new ApplyConnectionSettingsService(eventHandler);
        var presenterManager = new PresenterManager(errorHandler, logAgent, eventHandler, applyConnectionSettingsService);
        MessageAdapter = new MessageAdapter(
            errorHandler,
            new AddNewSettingsService(errorHandler, logAgent, serializer, presenterManager),
            new SaveSettingsService(errorHandler, logAgent, serializer, presenterManager),
            serializer,
            new OpenSettingsFromFileService(errorHandler, logAgent, serializer, presenterManager),
            new UpdateDeviceInformationService(errorHandler, logAgent, presenterManager),
            presenterManager,
            new RollBackService(errorHandler, serializer, presenterManager),
            applyConnectionSettingsService);
        DocumentFactory = new DocumentFactory(presenterManager);
    }

    public MessageConsumer MessageAdapter { get; }

    public IDocumentFactoryV2 DocumentFactory { get; }

    public IDataTemplate ViewTemplate { get; } =
        new FuncDataTemplate<EditorPresenter>((_, _) => new EditorView());
}
