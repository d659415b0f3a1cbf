// Stand-in for the host editor's device side: plays the device over TCP; not this project's code.
using System.Net.Sockets;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;

namespace Host;

/// <summary>
/// The host's event handler. On ConnectionStartedEvent it connects to IpAddress:Port, reads one line
/// "name;model;modification;version;autorun;running" and answers with device events.
/// </summary>
internal sealed class DeviceStandIn : IEventHandler
{
    private volatile TcpClient? _client;
    private ConnectionStartedEvent? _settings;

    public MessageConsumer? Plugin { get; set; }

    public Task Send(object @event)
    {
        switch (@event)
        {
            case ConnectionStartedEvent started:
                _ = Task.Run(() => Connect(started));
                break;
            case BreakConnectionStartedEvent:
                _ = Task.Run(Break);
                break;
        }

        return Task.CompletedTask;
    }

    private async Task Connect(ConnectionStartedEvent s)
    {
        var client = new TcpClient();
        bool opened = false, connected = false;
        try
        {
            await client.ConnectAsync(s.IpAddress, int.Parse(s.Port));
            _client = client;
            _settings = s;
            opened = true;
            using var reader = new StreamReader(client.GetStream());
            var fields = (await reader.ReadLineAsync() ?? throw new IOException("The device sent nothing.")).Split(';');
            string Field(int i) => i < fields.Length ? fields[i].Trim() : string.Empty;
            connected = true;
            await Deliver(new DeviceConnectedEvent
            {
                Login = s.Login, Password = s.Password, IpAddress = s.IpAddress, Port = s.Port,
                DeviceIpAddress = s.IpAddress,
                DeviceName = Field(0), DeviceModel = Field(1), DeviceModification = Field(2), DeviceVersion = Field(3),
                IsAutorunMode = Field(4) == "1",
                IsApplicationRunning = Field(5) switch { "1" => true, "0" => false, _ => null },
            });
            while (await reader.ReadLineAsync() is not null)
            {
            }

            throw new IOException("The device closed the connection.");
        }
        catch (Exception ex)
        {
            client.Dispose();
            if (opened && _client != client)
                return; // the host closed it itself
            _client = null;
            await Deliver(connected ? Failure<DeviceConnectionLostEvent>(s, ex) : Failure<StartPollingFailedEvent>(s, ex));
        }
    }

    private async Task Break()
    {
        var client = _client;
        _client = null;
        client?.Dispose();
        var s = _settings;
        await Deliver(new DeviceDisconnectedEvent
        {
            Login = s?.Login ?? "", Password = s?.Password ?? "", IpAddress = s?.IpAddress ?? "", Port = s?.Port ?? "",
        });
    }

    private static T Failure<T>(DeviceConnectionEvent s, Exception ex) where T : DeviceFailureEvent, new() =>
        new() { Login = s.Login, Password = s.Password, IpAddress = s.IpAddress, Port = s.Port, ErrorMessage = ex.Message };

    private Task Deliver(object @event)
    {
        Console.WriteLine($"[host] device event: {@event.GetType().Name}");
        return Plugin?.Receive(@event) ?? Task.CompletedTask;
    }
}
