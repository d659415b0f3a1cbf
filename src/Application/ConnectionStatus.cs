/*
 * Connection states a tab shows; NotConnected is its starting value.
 */
namespace ConnectionSettings.Application;

public enum ConnectionStatus
{
    NotConnected,
    Pending,
    Connected,
    ConnectionError
}
