using System;

namespace Veltario.Util.Proxy
{
	/// <summary>
	/// A delegate used by ProxySockets to report an error.
	/// </summary>
	internal delegate void ErrorHandler(Exception error);
}
