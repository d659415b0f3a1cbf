/*
 * Base for the status converters: the binding's value is checked for TStatus before the typed
 * Convert runs, and converting back is refused.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>A one-way converter from a status; other values give no value.</summary>
public abstract class StatusConverter<TStatus> : IValueConverter where TStatus : struct, Enum
{
    /// <summary>
    /// A null or non-TStatus value gives UnsetValue, and a parameter that is not a string reaches
    /// the typed Convert as null.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is TStatus status ? Convert(status, parameter as string) : AvaloniaProperty.UnsetValue;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    protected abstract object? Convert(TStatus status, string? parameter);
}
