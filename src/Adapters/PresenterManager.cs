/*
 * Keeps one EditorPresenter per project component id and answers lookups for them as a reply
 * agent. AddNewPresenter builds a presenter with empty login and password plus the given address
 * and port, validates it once and stores it. Reset drops every stored presenter, and the lookups
 * return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using AgentModel.Contract;
using ConnectionSettings.Application;
using ConnectionSettings.Application.Messages;
using ConnectionSettings.Infrastructure.Adapters.ViewModels;
using ConnectionSettings.Infrastructure.Properties;
using EditorModule.MessageSystem;

namespace ConnectionSettings.Infrastructure.Adapters
{
    /// <summary>
    /// Sub-receiver and setting ID storage for each open TAB
    /// </summary>
    public sealed class PresenterManager : BaseReplyAgent<IPresenterManagerMessage>
    {
        private readonly Dictionary<Guid, EditorPresenter> _presenters = new();
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IEventHandler _eventHandler;
        private readonly IApplyConnectionSettingsService _applyConnectionSettingsService;

        /// <summary>
        /// Runs on the synchronization context that is current now, the UI one, because the
        /// presenters it creates capture it.
        /// </summary>
        public PresenterManager(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IEventHandler eventHandler,
            IApplyConnectionSettingsService applyConnectionSettingsService)
            : base(errorHandler, TaskScheduler.FromCurrentSynchronizationContext(), logAgent)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _eventHandler = eventHandler;
            _applyConnectionSettingsService = applyConnectionSettingsService;
            RegisterHandler<AddNewPresenter>(Handle);
            RegisterHandler<Reset>(Handle);
            RegisterAskHandler<GetPresenterByComponentUId, EditorPresenter>(Handle);
            RegisterAskHandler<GetPresentersByConnectionSettings, EditorPresenter>(Handle);
        }

        private void Handle(AddNewPresenter c)
        {
            var presenter = new EditorPresenter(
                c.ProjectComponentUId,
                _errorHandler,
                _logAgent,
                _eventHandler,
                new ConnectionSettingsViewModel
                {
                    Login = string.Empty, 
                    Password = string.Empty,
                    IpAddress = c.IpAddress,
                    Port = c.Port,
                },
                _applyConnectionSettingsService) { Title = Resources.DocumentTitle };
            
            presenter.ViewModel.Validate();
            // Indexer assignment, so a duplicate id replaces the earlier presenter instead of
            // throwing.
            _presenters[c.ProjectComponentUId] = presenter;
        }

        private void Handle(Reset _) => _presenters.Clear();

        /// <summary>
        /// Returns null for an unknown id, which DocumentFactory turns into an exception.
        /// </summary>
        private EditorPresenter Handle(GetPresenterByComponentUId c) =>
            _presenters.GetValueOrDefault(c.ProjectComponentUId);

        /// <summary>
        /// Matches all four values with a case-sensitive comparison under the current culture.
        /// FirstOrDefault gives null when nothing matches and the first tab if two hold identical
        /// settings.
        /// </summary>
        private EditorPresenter Handle(GetPresentersByConnectionSettings c) =>
            _presenters.Values.FirstOrDefault(presenter => 
                string.Equals(c.Login, presenter.ViewModel.Login, StringComparison.CurrentCulture)
                && string.Equals(c.Password, presenter.ViewModel.Password, StringComparison.CurrentCulture)
                && string.Equals(c.IpAddress, presenter.ViewModel.IpAddress, StringComparison.CurrentCulture)
                && string.Equals(c.Port, presenter.ViewModel.Port, StringComparison.CurrentCulture));
    }
}
