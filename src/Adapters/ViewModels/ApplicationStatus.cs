/*
 * Application states a tab shows; Default is its starting value.
 */
namespace ConnectionSettings.Infrastructure.Adapters.ViewModels;

public enum ApplicationStatus
{
    Default,
    Running,
    NotRunning
}
