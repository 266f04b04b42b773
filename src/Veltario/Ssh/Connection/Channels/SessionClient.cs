using System ;
using Veltario.Util ;
using Veltario.Ssh.Connection.Messages;

namespace Veltario.Ssh.Connection.Channels
{
   /// <summary>
   /// Provides client side functionality for SSH session.
   /// </summary>
   public class SessionClient : Channel 
   {
      /// <summary>
      /// Type identifier of the channel as defined in 
      /// Section <c>4  Connection protocol channel mechanism</c> of the 
      /// SSH CONNECTION protocol.
      /// </summary>
      public const string TYPE="session";
      /// <summary>
      /// Returns client end point from the connection object 
      /// that was previously connected and authenticated.
      /// </summary>
      /// <param name="windowSize">The initial receiving window size 
      /// of the channel used for flow control. See Section <c>5.2  Data Transfer</c>
      /// of the SSH CONNECTION protocol in regards to "window size".</param>
      /// <param name="packetSize">Maximum size in bytes the remote
      /// host may send in a payload for this channel.</param>
      /// <param name="connection">Connection object that was previously 
      /// connected to the remote host.</param>
      /// <returns>Client end of the session.</returns>
      /// <exception cref="ConnectionException">Session channel was 
      /// not opened for some reason.</exception>
      public static  SessionClient Create(long windowSize,
         long packetSize,Connection connection) 
      {
         Assert.NotNull(connection) ;
         SessionOpenRequest request= new SessionOpenRequest(
            windowSize,packetSize);
         return (SessionClient)connection.RequestChannel(request);
      }
      internal SessionClient(Parameters parameters,Connection connection) 
         : base(parameters,connection) 
      {
      }
      /// <summary>
      /// Requests to allocate a pseudo-terminal (tty).
      /// <para>Section <c>6.2  Pseudo-terminal Requests</c> of the SSH CONNECTION protocol requires the receiving 
      /// side to start executing the pseudo-terminal when the request is received. Other requests
      /// are only allowed after the terminal was successfully allocated. In particular, <see cref="StartShell(bool)"/>
      /// or <see cref="Exec(string,bool)"/> must not be send before the response(if expected) is received.
      /// </para>
      /// </summary>
      /// <param name="type">Tty type could be <c>xterm</c>, <c>vt100</c> or a 
      /// another terminal type obviously supported by remote host.
      /// <para>If more than one type is supported (which is usually 
      /// the case with xterm and vt100) they should be presented as separate request calls.
      /// </para>
      /// </param>
      /// <param name="charWidth">Terminal character width. If <paramref name="pixelWidth"/>
      /// is not zero then the remote host may ignore this value.</param>
      /// <param name="charHeight">Terminal character height.If <paramref name="pixelHeight"/>
      /// is not zero then the remote host may ignore this value.</param>
      /// <param name="pixelWidth">Terminal pixel width.</param>
      /// <param name="pixelHeight">Terminal pixel height.</param>
      /// <param name="modes">Encoded terminal modes (see <see cref="TerminalModesEncoder"/>). 
      /// Values specified in this parameter enable/disable such terminal modes as special characters in the
      /// tty (such as what character works like a backspace) and 
      /// tty sentences, such as what character means return.
      /// <para>Some terminal modes make clients extra "picky" about what behavior they
      /// exhibit. Thus, for example, clients for <c>termios</c> may insist that newlines in 
      /// the payload of the channel be received as CR LF (see "onlcr" mode) or that all keyboard 
      /// input be echoed to the server (see "echo" mode). Lisp clients, on the other hand, don't 
      /// care all that much, but take issue with unexpected additional characters in the input.
      /// </para>
      /// <para>If you don't care terminal mode thing, such as high level client (such as <see cref="TelnetClient"/>) 
      /// or just need to start a shell, you can pass <c>null</c> value to this argument and the default 
      /// values would be utilized.
      /// </para>
      /// </param>
      /// <param name="wantReply">Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification) in
      /// requesting the tty.
      /// </param>
      /// <exception cref="IOException">I/O error with the stream.</exception>
      /// <seealso cref="TerminalModesEncoder"/>
      /// <seealso cref="TerminalModes"/>
      /// <seealso cref="StartShell(bool)"/>
      /// <seealso cref="Exec(string,bool)"/>
      /// <seealso cref="ChangeTerminalWindow(long,long,long,long,bool)"/>
      public void  RequestPty(string type,long charWidth, long charHeight,long pixelWidth,long pixelHeight,
         byte [] modes,bool wantReply) 
      {
         PtyData data;
         data = new PtyData(
            type,charWidth,charHeight,pixelWidth,pixelHeight,modes);
         SendRequest(data.Type,data.ToArray() ,
            wantReply);
      }
      /// <summary>
      /// Sets an environment variable.  The environment primarily
      /// works the same way it does on Unix systems, and is orthogonal
      /// to other request types.  Many environment variables are
      /// pre-defined, and have their standard meanings.
      /// <p/>
      /// Many servers are configured to not accept setting arbitrary
      /// variables in this manner.
      /// <p/>
      /// Note that these environment variables are set only for the
      /// server-side operations.
      /// </summary>
      /// <param name="name">the name of the environment variable</param>
      /// <param name="val">the member to set the env variable to</param>
      /// <param name="wantReply">if wantReply is true, this function will return
      /// only when the client has received confirmation or failure for
      /// this request.  If wantReply is false this function will return
      /// immediately.</param>
      /// <exception cref="IOException">if there was an error making the request</exception>
      /// <exception cref="ConnectionException">if this connection has been closed</exception>
      public void  SetEnvironmentVariable(string name,string val, bool wantReply) 
      {
         EnvironmentVariableData data;
         data = new EnvironmentVariableData(
            name, val);
         SendRequest(data.Type,data.ToArray () ,
            wantReply) ;
      }
      /// <summary>
      /// Executes default shell on the remote host. The terminal modes are set 
      /// to default unless they were previously set by <see cref="RequestPty(string,long,long,long,long,byte[],bool)"/> call.
      /// To Execute non-shell command use <see cref="Exec(string,bool)"/>.
      /// </summary>
      /// <param name="wantReply">Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification) in starting
      /// the shell.
      /// <para>In most cases you want to know if shell was executed or not so in most cases
      /// you should set this argument to true to get a response back from the server.
      /// </para>
      /// </param>
      /// <exception cref="IOException">An I/O error occurred.</exception>
      /// <seealso cref="Exec(string,bool)"/>
      /// <seealso cref="StartSubsystem(string,bool)"/>
      /// <seealso cref="RequestPty(string,long,long,long,long,byte[],bool)"/>
      public void  StartShell(bool wantReply) 
      {
         ShellData data;
         data = new ShellData();
         SendRequest(data.Type,data.ToArray () ,
            wantReply) ;
      }
      /// <summary>
      /// This method executes the given command.  The command should not be
      /// null.<p/>
      /// <p/>
      /// This method returns before the command is actually executed at
      /// server side.  The methods <see cref="Out()"/> and <see cref="Extended"/> methods
      /// may be used to access the stdout and stderr streams of the command
      /// respectively. The return value of the command can be only
      /// retrieved after it has finished and reached its EOF.
      /// <p/>
      /// Before using exec you may first consider instead to start a regular shell
      /// and then call exec(cmd) in the shell. After the command finishes execution
      /// the operator would presumably want to continue use the shell with the peer.
      /// </summary>
      /// <param name="command">Command to execute.</param>
      /// <param name="wantReply">Should you set this value to false the return of 
      /// this method is value if the server responded with any verification or not.</param>
      /// <exception cref="IOException">An I/O error occurred.</exception>
      /// <see cref="StartShell(bool)"/>
      /// <see cref="StartSubsystem(string,bool)"/>
      /// <see cref="RequestPty(string,long,long,long,long,byte[],bool)"/>
      public void  Exec(string command,bool wantReply) 
      {
         ExecData data;
         data = new ExecData(command);
         SendRequest(data.Type,data.ToArray() ,
            wantReply) ;
      }
      /// <summary>
      /// Begins execution of remote subsystem on remote host such as sftp.
      /// </summary>
      /// <param name="name">Name of the subsystem to request. According  to 
      /// Section <c>6.5  Starting a Subsystem</c> of the SSH CONNECTION protocol
      /// subsystem names must be makred with name suffix <c>@domain</c>, where 
      /// name is how the subsystem is known in <c>domain</c>&#46;
      /// <code>
      /// sshclient.StartSubsystem("sftp@vendor.example");
      /// </code>
      /// In this example subsystem named <c>sftp</c> was actually called in
      /// domain <c>vendor.example</c>. Vendors should use values from versign conventions
      /// as domain names.
      /// </param>
      /// <param name="wantReply">
      /// Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification) in starting
      /// the subsystem.
      /// <para>In most cases you want to know if subsystem was executed or not so in most cases
      /// you should set this argument to <c>true</c> to get a response back from the server.
      /// </para>
      /// </param>
      /// <exception cref="IOException">An I/O error occurred.</exception>
      /// <see cref="StartShell(bool)"/>
      /// <see cref="Exec(string,bool)"/>
      /// <see cref="RequestPty(string,long,long,long,long,byte[],bool)"/>
      public void  StartSubsystem(string name,bool wantReply) 
      {
         SubsystemData data;
         data = new SubsystemData(name);
         SendRequest(data.Type,data.ToArray() ,
            wantReply) ;
      }
      /// <summary>
      /// Notifies the remote side that the local window size
      /// has changed.
      /// </summary>
      /// <param name="charWidth">New width of the window in characters.</param>
      /// <param name="charHeight">New height of the window in characters.</param>
      /// <param name="pixelWidth">New with of the window in pixels or zero 
      /// if not explicitly specified.</param>
      /// <param name="pixelHeight">New height of the window in pixels or zero 
      /// if not explicitly specified.</param>
      /// <param name="wantReply">Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification) in changing
      /// the terminal size.</param>
      /// <exception cref="IOException">I/O error while communicating with
      /// the remote host.</exception>
      public void  ChangeTerminalWindow(long charWidth,long charHeight,
         long pixelWidth,long pixelHeight,bool wantReply) 
      {
         TerminalWindowData data;
         data = new TerminalWindowData(charWidth,charHeight,
            pixelWidth,pixelHeight);
         SendRequest(data.Type,data.ToArray() ,
            wantReply) ;
      }
      /// <summary>
      /// Enables/disables local flow control.
      /// </summary>
      /// <param name="clientCanDo">Set this to true if flow control is allowed of 
      /// false if it is not allowed.</param>
      /// <param name="wantReply">Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification) in enabling/disabling
      /// the flow control.</param>
      /// <exception cref="IOException">I/O error while communicating with
      /// the remote host.</exception>
      public void  SwitchLocalFlowControl(bool clientCanDo,bool wantReply) 
      {
         FlowControlData data;
         data = new 
            FlowControlData(clientCanDo);
         SendRequest(data.Type,data.ToArray() ,
            wantReply) ;
      }
      /// <summary>
      /// Sends a signal. <p/>
      /// <para/>Please take a look at section 6.9 : Signals of the SSH CONNECTION protocol for a well defined list of
      /// signals that can be sent via this method.
      /// </summary>
      /// <param name="name">The name of the signal.</param>
      /// <param name="wantReply">If wantReply is true, this function will return
      /// only when the client has received confirmation or failure for
      /// this request.  If wantReply is false this function will return
      /// immediately.
      /// </param>
      /// <exception cref="IOException">If there was an error making the request.</exception>
      /// <exception cref="ConnectionException">If this connection has been closed.</exception>
      /// <seealso cref="StartShell(bool)"/>
      /// <seealso cref="RequestPty(string,long,long,long,long,byte[],bool)"/>
      /// <seealso cref="Channel"/>
      /// <seealso cref="Exec(string,bool)"/>
      public void  Signal(string name,bool wantReply) 
      {
         SignalData data;
         data=new SignalData(name);
         SendRequest(data.Type,data.ToArray() ,wantReply) ;
      }
      /// <summary>
      /// Send request of the specified type. Encoding/decoding of
      /// the specified data is responsibility of the caller. Use
      /// the following methods to encode/decode specific types of requests:
      /// <list type="bullet">
      ///   <item>
      ///     <see cref="StartShell(bool)"/> to start a shell
      ///   </item>
      ///   <item>
      ///     <see cref="Exec(string,bool)"/> to execute on command on the remote side
      ///   </item>
      ///   <item>
      ///     <see cref="StartSubsystem(string,bool)"/> to execute a subsystem on the remote side
      ///   </item>
      ///   <item>
      ///     <see cref="RequestPty(string,long,long,long,long,byte[],bool)"/> to request terminal
      ///   </item>
      ///   <item>
      ///     <see cref="ChangeTerminalWindow(long,long,long,long,bool)"/> to notify about
      ///     changing window on this side
      ///   </item>
      ///   <item>
      ///     <see cref="SwitchLocalFlowControl(bool,bool)"/> to turn flow control on/off
      ///   </item>
      ///   <item>
      ///     <see cref="Signal(string,bool)"/> to send a signal
      ///   </item>
      /// </list>
      /// 
      /// </summary>
      /// <param name="type">Type of the request.</param>
      /// <param name="data">Data of the request.</param>
      /// <param name="wantReply">Set this false only if you are an optimist and do not care 
      /// if the server succeed (or not to bother you with an error notification).</param>
      /// <exception cref="IOException">I/O error while communicating with
      /// the server.</exception>
      /// <see cref="StartShell(bool)"/>
      /// <see cref="Exec(string,bool)"/>
      /// <see cref="StartSubsystem(string,bool)"/>
      /// <see cref="RequestPty(string,long,long,long,long,byte[],bool)"/>
      /// <see cref="ChangeTerminalWindow(long,long,long,long,bool)"/>
      /// <see cref="SwitchLocalFlowControl(bool,bool)"/>
      /// <see cref="Signal(string,bool)"/>
      public void  SendRequest(string type,byte []  data,bool wantReply) 
      {
         SessionRequest request;
         request = new SessionRequest(type,wantReply,data);
         SendRequest(request) ;
      }
      private class SessionOpenRequest:
         Connection.ChannelOpenRequest 
      {
         private readonly long windowSize;
         private readonly long packetSize;
         private readonly BooleanLock doneLock=
            new BooleanLock(false) ;
         private SshMsgChannelOpen openMessage=null;
         private Connection connection=null;
         private Channel channel=null;
         public SessionOpenRequest(long windowSize,long packetSize)
         {
            this.windowSize=windowSize;
            this.packetSize=packetSize;
         }
         public Channel Run(long localNo,Connection connection)
         {
            Assert.NotNull(connection);
            lock(doneLock)
            {
               while( true )
               {
                  doneLock.Value=false;
                  openMessage=new SshMsgChannelOpen(
                     TYPE,localNo,windowSize,
                     packetSize,new byte[0]) ;
                  this.connection=connection ;
                  channel = null ;
                  this.connection.SendMessage( openMessage);
                  doneLock.WaitUntilTrue(0) ;
                  if(channel == null)
                     throw new ConnectionException("channel open failure") ;
                  return  channel;
               }
            
            }
         }
         public void Cancel() 
         {
            doneLock.Value=true;
         }
         public Channel OnConfirmation
            (SshMsgChannelOpenConfirmation response) 
         {
            Assert.NotNull(response) ;
            lock(doneLock)
            {
               Channel.Parameters parameters;
               Assert.Truth(doneLock.IsFalse,
                  "request wasn't send");
               parameters = Channel.Parameters.CreateClientParameters(
                  openMessage,response) ;
               channel=new SessionClient(parameters,
                  connection);
               doneLock.Value = true;
               return channel;
            }
         }
         public void OnFailure(SshMsgChannelOpenFailure response)
         {
            Assert.NotNull(response);
            lock(doneLock)
            {
               Assert.Truth(doneLock.IsFalse,
                  "request wasn't send");
               doneLock.Value = true;
            }
         }
      }
      private class SessionRequest:
         Channel.Request 
      {
         private readonly string type;
         private readonly bool wantReply;
         private readonly byte [] data;
         private readonly BooleanLock replyLock =
            new BooleanLock(false) ;
         private bool failed=false;
         public SessionRequest(string type,
            bool wantReply,byte [] data) 
         {
            Assert.NotNull(type);
            Assert.NotNull(data);
            this.type=type;
            this.wantReply=wantReply;
            this.data=data;
         }
         public void Run(Channel channel)
         {
            Assert.NotNull(channel);
            lock(replyLock)
            {
               SshMsgChannelRequest request;
               replyLock.Value=false;
               failed = false;
               request = new SshMsgChannelRequest(channel.RemoteNo,
                  type,wantReply,
                  data) ;
               channel.SendMessage(request);
               if(!wantReply)
                  return ;
               replyLock.WaitUntilTrue(0) ;
               if(failed)
                  throw new ConnectionException("request failed") ;
            }
         }
         public void Cancel() 
         {
            lock(replyLock)
            {
               failed=true;
               replyLock.Value=true;
            }
         }
         public void OnSuccess(SshMsgChannelSuccess response)
         {
            Assert.NotNull(response);
            replyLock.Value=true;
         }
         public void OnFailure(SshMsgChannelFailure response)
         {
            Assert.NotNull(response);
            lock(replyLock)
            {
               failed = true;
               replyLock.Value=true;
            }
         }
      }
   }
}
