/*
 * Queues forwarded TCP channels for one remote address and port until callers take them.
 * PutChannel appends a channel and wakes waiters, and Accept removes them in arrival order,
 * blocking while the queue is empty. The channels list is both the queue and the monitor both
 * sides lock. Dispose closes the port, disposes queued channels, wakes blocked Accept calls so
 * they throw, and asks an open connection to cancel the forwarding.
 */
using Veltario.Ssh.Util;
using System.IO;
using System.Collections;
using System.Threading;
using Encoding = System.Text.Encoding;
using Veltario.Util;
using Veltario.Ssh.Connection.Messages;

namespace Veltario.Ssh.Connection.Channels
{
   public class RemotePort
   {
      private readonly string address;
      private readonly int port;
      private readonly ConnectionClient connection;
      /// <summary>
      /// The port is the first uint32 read from data, cast to int.
      /// </summary>
      public RemotePort(string address,byte[] data,ConnectionClient connection)
         : this(address,(int)new SshMemoryReader(data).ReadUint32(),connection)
      {
      }
      private readonly IList channels=new ArrayList();
      private volatile bool closed=false;
      public RemotePort(string address,int port,ConnectionClient connection) 
      {
         Assert.NotNull(address) ;
         this.address=address;
         this.port=port;
         this.connection=connection;
      }
      public  bool IsClosed
      {
         get
         {
            return closed;
         }
      }
      public  int Port
      {
         get
         {
            return port;
         }
      }
      public  string Address
      {
         get
         {
            return address;
         }
      }
      public TcpChannel Accept()
      {
         TcpChannel channel;
         lock (channels)
         {
            // PulseAll wakes every waiter, so each one rechecks the queue before taking the head
            // channel.
            while (channels.Count == 0 && !IsClosed)
               Monitor.Wait(channels);
            if (IsClosed)
               throw new IOException ("remote port forwarding is closed") ;
            channel=channels[0] as TcpChannel;
            channels. RemoveAt(0) ;
            return channel;
         }
      }
      public void PutChannel(TcpChannel channel) 
      {
         Assert.NotNull(channel) ;
         lock (channels)
         {
            channels. Add(channel) ;
            Monitor.PulseAll(channels) ;
         }
      }
      public void  Dispose () 
      {
         if (IsClosed)
            return ;
         // Closed is set before the lock so that woken waiters see it and throw instead of waiting
         // again.
         closed=true;
         lock (channels)
         {
            foreach (TcpChannel channel in channels)
               channel.Dispose() ;
            channels.Clear() ;
            Monitor.PulseAll(channels) ;
         }
         if (!connection.IsClosed)
            connection.CancelRemotePort(address,port) ;
      }
   }
}
