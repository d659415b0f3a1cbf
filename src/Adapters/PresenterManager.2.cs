/*
 * Owns the in-memory map from project component id to editor presenter and answers queries about
 * it as a reply agent. AddNewPresenter builds a presenter from the message's settings, validates
 * it and stores it, replacing any earlier one for the same id. Reset empties the map, and both
 * lookups return null when nothing matches.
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
using FunctionalProgramming;

namespace ConnectionSettings.Infrastructure.Adapters;

public sealed class PresenterManager(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IEventHandler eventHandler,
    IApplyConnectionSettingsService applyConnectionSettingsService)
    : BaseReplyAgent<IPresenterManagerMessage>
{
    /// <summary>
    /// Keyed by ProjectComponentUId; Reset only clears these references.
    /// </summary>
    private readonly Dictionary<Guid, EditorPresenter> _presenters = [];
    private readonly IAgent<Exception> _errorHandler = errorHandler;
    private readonly IAgent<LogMessage> _logAgent = logAgent;
    private readonly IEventHandler _eventHandler = eventHandler;
    private readonly IApplyConnectionSettingsService _applyConnectionSettingsService = applyConnectionSettingsService;

    private void Handle(AddNewPresenter c)
    {
        var presenter = new EditorPresenter(
            c.ProjectComponentUId,
            _errorHandler,
            _logAgent,
            _eventHandler,
            new ConnectionSettingsViewModel
            {
                Login = c.Login,
                Password = c.Password,
                IpAddress = c.IpAddress,
                Port = c.Port,
            },
            _applyConnectionSettingsService)
        {
            Title = Resources.DocumentTitle,
        };
        
        // Validated before storing, so the first view already shows any field errors.
        presenter.ViewModel.Validate();

        _presenters[c.ProjectComponentUId] = presenter;
    }

    private void Handle(Reset c)
    {
        _presenters.Clear();
    }

    private EditorPresenter? Handle(GetPresenterByComponentUId c) =>
        _presenters.GetValueOrDefault(c.ProjectComponentUId);

    /// <summary>
    /// Returns the first presenter whose login, password, address and port all match under
    /// culture-sensitive comparison. With several matches, the winner follows dictionary
    /// enumeration order, which this code does not define.
    /// </summary>
    private EditorPresenter? Handle(GetPresentersByConnectionSettings c) =>
        _presenters.Values.FirstOrDefault(presenter =>
            string.Equals(c.Login, presenter.ViewModel.Login, StringComparison.CurrentCulture) &&
            string.Equals(c.Password, presenter.ViewModel.Password, StringComparison.CurrentCulture) &&
            string.Equals(c.IpAddress, presenter.ViewModel.IpAddress, StringComparison.CurrentCulture) &&
            string.Equals(c.Port, presenter.ViewModel.Port, StringComparison.CurrentCulture));
}
