using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace ConnectionSettings.Infrastructure.Adapters.Behaviors;

/// <summary>
/// Enter in a text box moves the focus to the control named by FocusTargetAfterEnter, so the text
/// box loses the focus, and runs its edit command, before the key goes on.
/// </summary>
public sealed class FocusTargetAfterEnterBehavior : Behavior<Control>
{
    public static readonly StyledProperty<string?> FocusTargetAfterEnterProperty =
        AvaloniaProperty.Register<FocusTargetAfterEnterBehavior, string?>(nameof(FocusTargetAfterEnter));

    public string? FocusTargetAfterEnter
    {
        get => GetValue(FocusTargetAfterEnterProperty);
        set => SetValue(FocusTargetAfterEnterProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    protected override void OnDetaching()
    {
        AssociatedObject?.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        base.OnDetaching();
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && e.Source is TextBox && FocusTargetAfterEnter is { } targetName)
            AssociatedObject?.FindControl<Control>(targetName)?.Focus();
    }
}
