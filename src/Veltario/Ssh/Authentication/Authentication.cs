/*
 * Runs the user login service over an established transport. The base class holds the transport,
 * the configuration and a prefixed logger, and forwards message sending, receiving and
 * registration straight to the transport. On construction the client subclass asks the transport
 * for the login service and registers the reply messages it must recognise. It then hands each
 * Authenticate call to the method client that the configuration returns for the given name.
 * Disposal only marks the service closed and releases its logger.
 */
using System;
using Veltario.Util;
using Veltario.Ssh.Authentication.Methods;
using Veltario.Ssh.Authentication.Messages;
using Veltario.Ssh.Transport;

namespace Veltario.Ssh.Authentication
{

    public abstract class Authentication : IDisposable
    {
        public Authentication(Transport.Transport transport, AuthenticationConfiguration config)
        {
            Assert.NotNull(transport);
            Assert.NotNull(config);
            this.transport = transport;
            this.config = config;

            // Each service gets its own logger, built from the configuration's level and stream at
            // this moment.
            logger = this.config.CreateLogger();
            logger.Prefix = AUTHENTICATION_LOG_PREFIX;
        }

        ~Authentication()
        {
            Dispose();
        }

        public byte[] SessionId
        {
            get { return transport.SessionId; }
        }

        public bool IsClosed
        {
            get { return closed.IsTrue; }
        }

        public AuthenticationConfiguration Configuration
        {
            get { return config; }
        }

        /// <summary>
        /// The flag is tested and set under the lock, so only the first caller logs and disposes
        /// the logger. Later calls, including one from the finalizer, return early.
        /// </summary>
        public void Dispose()
        {
            lock (closed)
            {
                if (IsClosed)
                {
                    return;
                }

                closed.Value = true;
            }

            logger.Info("service closed");
            logger.Dispose();
            GC.SuppressFinalize(this);
        }

        public void SendMessage(Message msg)
        {
            transport.SendMessage(msg);
        }

        public Message ReceiveMessage()
        {
            return transport.ReceiveMessage();
        }

        public void RegisterMessage(Message.Creator creator)
        {
            transport.RegisterMessage(creator);
        }

        public void UnregisterMessage(byte type)
        {
            transport.UnregisterMessage(type);
        }

        public bool KnowsMessage(byte type)
        {
            return transport.KnowsMessage(type);
        }


        public const string SERVICE = "ssh-userauth";
        private const string AUTHENTICATION_LOG_PREFIX = "[SSH AUTHENTICATION]";
        protected readonly Transport.Transport transport;
        protected readonly AuthenticationConfiguration config;
        protected readonly Logger logger;
        protected readonly BooleanLock closed = new BooleanLock(false);
    }

    public class AuthenticationClient : Authentication
    {
        public AuthenticationClient(TransportClient client, AuthenticationConfiguration config) : base(client, config)
        {
            // The service is requested first. The failure, success and banner reply types are then
            // registered so the transport can decode them during a method exchange.
            client.RequestService(SERVICE);
            SetupMessages();
        }

        protected void SetupMessages()
        {
            RegisterMessage(SshMsgUserauthFailure.CREATOR);
            RegisterMessage(SshMsgUserauthSuccess.CREATOR);
            RegisterMessage(SshMsgUserauthBanner.CREATOR);
        }

        public void Authenticate(User user, string serviceName, string methodName)
        {
            Veltario.Util.Assert.NotNull(user);
            Veltario.Util.Assert.NotNull(serviceName);
            Veltario.Util.Assert.NotNull(methodName);

            logger.Info("user authentication started, name: " + user.Name + ", method: " + methodName);

            // An unknown method name fails the assertion in GetClient. This service is passed on
            // so the method client can exchange messages, and success is logged only if that call
            // returns without throwing.
            MethodClient methodClient = config.GetClient(methodName);
            methodClient.Authenticate(user, serviceName, this);

            logger.Info("user authentication succeeded");
        }
    }

}
