/*
 * Supplies the host editor with the tab document for a component by asking the presenter manager
 * for the presenter stored under that component id. If no presenter is stored there, the ask
 * yields null and an InvalidOperationException is thrown instead.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Contract;
using UniformResourceName;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Infrastructure.Adapters
{
    internal class DocumentFactory : IDocumentFactoryV2
    {
        private readonly IReplyAgent<IPresenterManagerMessage> _presenterManager;

        public Urn DocumentUrn { get; } = Urn.FromNss(Constants.PluginName);

        public DocumentFactory(IReplyAgent<IPresenterManagerMessage> presenterManager) =>
            _presenterManager = presenterManager;

        /// <inheritdoc />
        public async Task<TabDocument> CreateDocument(Guid componentUId) =>
            await _presenterManager.Ask<EditorPresenter>(new GetPresenterByComponentUId(componentUId)) ??
            throw new InvalidOperationException();
    }
}
