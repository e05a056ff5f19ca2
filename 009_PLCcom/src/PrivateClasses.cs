/// <summary>
/// Interfaces for creating connections, querying and closing them, and running work.
/// </summary>
internal interface IConnectionProvider
{
    IConnection CreateConnection();
}

internal interface IConnection
{
    bool IsConnected();
    object GetHandle();
    void Disconnect();
}

internal interface IRunnable
{
    void Run();
}
