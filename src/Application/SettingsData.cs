namespace ConnectionSettings.Application;

/// <summary>An entered value and whether it passed validation.</summary>
public sealed record SettingsData(string Value, bool IsValid);
