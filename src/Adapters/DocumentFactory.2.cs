/*
 * Turns a component id into its editor tab by asking the presenter manager agent for that
 * component's presenter. It throws when there is none, and exposes the plugin URN under both the
 * current and the obsolete property name.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Contract;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConnectionSettings.Infrastructure.Adapters;

internal class DocumentFactory(
    IReplyAgent<IPresenterManagerMessage> presenterManager)
    : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.PluginName);

    public async Task<TabDocument> CreateDocument(Guid componentUId)
    {
        var presenter = await presenterManager.Ask<EditorPresenter>(new GetPresenterByComponentUId(componentUId));

        // Null means no presenter was added for this id, or the manager was reset since.
        return presenter ?? throw new InvalidOperationException();
    }

    [Obsolete]
    public Urn PluginUrn => DocumentUrn;

    Urn IDocumentFactoryV2.DocumentUrn => DocumentUrn;
}
