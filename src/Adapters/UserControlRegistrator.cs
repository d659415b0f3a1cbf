/*
 * Links a presenter's notifications to the view that is currently showing it. The view registers
 * one display action while it is attached to the visual tree and disposes the registration when it
 * is detached. Show forwards to that action and drops notifications while nothing is registered.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using AgentModel;

namespace ConnectionSettings.Infrastructure.Adapters;

public sealed class UserControlRegistrator
{
    private Action<Notification>? _action;
    
    public IDisposable Register(Action<Notification> showAction)
    {
        // Only one display can be registered at a time, so a second Register before the first is
        // disposed throws.
        if (_action != null)
            throw new InvalidOperationException();

        _action = showAction;
        return Disposable.Create(() =>
        {
            _action = null;
        });
    }

    public void Show(Notification notification) =>
        _action?.Invoke(notification);
}

public static class UserControlRegistratorExtensions
{
    public static void WhenOpened(this UserControl control, Func<IDisposable> registration)
    {
        IDisposable? registrationDispose = null;
        
        control.AttachedToVisualTree += (sender, e) =>
        {
            // Attaching twice without a detach in between throws.
            if (registrationDispose != null)
                throw new InvalidOperationException();
            
            registrationDispose = registration();
        };

        control.DetachedFromVisualTree += (sender, e) =>
        {
            registrationDispose?.Dispose();
            registrationDispose = null;
        };
    }
}
