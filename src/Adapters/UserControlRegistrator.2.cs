/*
 * Holds at most one notification sink. A view registers a show action and disposes the returned
 * handle to unregister; a second registration throws, and Show with no sink does nothing.
 */
using System;
using Avalonia.Controls.Notifications;
using AgentModel;

namespace ConnectionSettings.Infrastructure.Adapters;

public sealed class UserControlRegistrator
{
    private Action<Notification>? _action;

    public IDisposable Register(Action<Notification> showAction)
    {
        if (_action is not null)
        {
            throw new InvalidOperationException();
        }

        _action = showAction;

        return Disposable.Create(() => _action = null);
    }

    public void Show(Notification notification)
    {
        _action?.Invoke(notification);
    }
}
