/*
 * Callback for a finished handshake, carrying the exception that occurred, if any.
 */
using System;

namespace Veltario.Util.Proxy
{
    internal delegate void HandShakeComplete(Exception error);
}
