/*
 * Reads an rlogin stream byte by byte on its own thread and hands the bytes to Rlogin as data
 * events, batching them until no more input is waiting.
 */
using System.IO;
using System.Net.Sockets;

namespace Veltario.Telnet
{
	public class RloginReader {
		private NetworkStream stream;
		private Rlogin     rlogin;

		public RloginReader(
			Rlogin rlogin, 
			NetworkStream stream) 
		{
			this.stream = stream;
			this.rlogin = rlogin;
		}

		public void Run()
		{
			// our byte array to store the data into.
			MemoryStream mem = new MemoryStream();
			// our input buffer.
			int inChar = 0;
			try
			{
				while((inChar = stream.ReadByte()) != -1)
				{
					mem.WriteByte((byte) inChar);
					// A chunk ends whenever the socket buffer is empty, so a chunk's size depends
					// on how the bytes arrive.
					if (!stream.DataAvailable)
					{
						rlogin.FireDataReceivedEvent(
							this, 
							new RloginDataReceivedEventArgs(mem.ToArray()));
						mem.SetLength(0);
					}
				}
			}
			catch (IOException)
			{
				// The host reset the connection, or Disconnect closed it: the reader ends here, as
				// nothing would catch the error on its own thread.
			}
			finally
			{
				// Disconnect is called whether the stream ended normally or failed, so a reset
				// connection raises the Disconnected event.
				rlogin.Disconnect();
			}
		}
	}
}
