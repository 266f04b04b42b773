namespace Veltario.Util.Proxy
{
	/// <summary>
	/// The list of available proxy types
	/// </summary>
	public enum ProxyTypes 
	{
		None = 0, 
		Socks4 = 1, 
		Socks5 = 2, 
	};
}
