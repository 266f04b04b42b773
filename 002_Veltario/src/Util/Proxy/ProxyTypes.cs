namespace Veltario.Util.Proxy
{
    /// <summary>
    /// None means connect directly without any proxy handshake.
    /// </summary>
    public enum ProxyTypes
    {
        None,
        Socks4,
        Socks5
    }
}
