using ConnectionSettings.Infrastructure.Adapters.ViewModels;

namespace ConnectionSettings.Infrastructure.Adapters.Converters;

/// <summary>Whether the status is the one that the parameter names.</summary>
public sealed class ApplicationStatusToStyleClassConverter : StatusConverter<ApplicationStatus>
{
    protected override object Convert(ApplicationStatus status, string? parameter) => status.ToString() == parameter;
}
