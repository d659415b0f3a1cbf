namespace ConnectionSettings.Application;

public enum InjectingAgentType
{
    SaveSettingsService,
    UpdateDeviceInformationService
}

/// <summary>Names which of the plug-in's agents a constructor parameter of type IAgent takes.</summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class InjectAgentAttribute(InjectingAgentType agentType) : Attribute
{
    public InjectingAgentType AgentType { get; } = agentType;
}
