/*
 * Holds settings that can be read and changed from several threads. The base class keeps the
 * logging level and output stream and builds loggers from them on demand. The login settings add a
 * pause between attempts, a strategy object and a table of method clients keyed by name. The none,
 * keyboard-interactive and password methods are registered at construction, and the login service
 * picks its method client from this table.
 */
using System;
using System.Collections;
using System.IO;
using Veltario.Util;
using Veltario.Ssh.Authentication.Methods;

namespace Veltario.Util
{

    public class Configuration
    {
        public virtual Logger.Level LoggerLevel
        {
            get { return loggerLevel; }
            set
            {
                Assert.NotNull(value);
                loggerLevel = value;
            }
        }

        public virtual System.IO.TextWriter LoggerStream
        {
            get { return loggerStream; }
            set
            {
                Assert.NotNull(value);
                loggerStream = value;
            }
        }

        public virtual Logger CreateLogger()
        {
            return new Logger(loggerLevel, loggerStream);
        }

        /// <summary>
        /// Volatile so that a change made on one thread is seen by others; logging defaults to off
        /// and writes to the console.
        /// </summary>
        private volatile Logger.Level loggerLevel = Logger.Level.OFF;
        private volatile System.IO.TextWriter loggerStream = Console.Out;
    }

}

namespace Veltario.Ssh.Authentication
{

    public class AuthenticationConfiguration : Veltario.Util.Configuration
    {
        public AuthenticationConfiguration() : base()
        {
            // Each client is stored under its Name, and Hashtable.Add throws on a duplicate key,
            // so adding a client whose name is already present fails instead of replacing the old
            // one.
            AddClient(new NoneMethodClient());
            AddClient(new KbiMethodClient(true));
            AddClient(new PasswordMethodClient());
        }

        public long AttemptsPause
        {
            get { return attemptsPause; }
            set
            {
                // Zero is allowed, while a negative value fails the assertion and the previous
                // value stays (5000 by default).
                Assert.GreaterOrEqual(value, 0L, "bad pause value");
                attemptsPause = value;
            }
        }

        public ClientAuthenticationStrategy AuthenticationStrategy
        {
            get { return authStrategy; }
            set
            {
                Assert.NotNull(value);
                authStrategy = value;
            }
        }

        public void AddClient(MethodClient client)
        {
            Assert.NotNull(client);
            lock (clients)
            {
                clients.Add(client.Name, client);
            }
        }

        public void RemoveClient(string name)
        {
            Assert.NotNull(name);
            lock (clients)
            {
                clients.Remove(name);
            }
        }

        public bool ContainsClient(string name)
        {
            Assert.NotNull(name);
            lock (clients)
            {
                return clients.Contains(name);
            }
        }

        public void removeAllClients()
        {
            lock (clients)
            {
                clients.Clear();
            }
        }

        public MethodClient GetClient(string name)
        {
            lock (clients)
            {
                // ContainsClient takes the same lock again, which the thread already holding it
                // may do, so the check and the lookup see the same table.
                Assert.Truth(ContainsClient(name), "unknown method: " + name);
                return (MethodClient)clients[name];
            }
        }

        /// <summary>
        /// Returns the registered method names in the Hashtable's enumeration order, which is
        /// undefined, as a new string array that the caller may change.
        /// </summary>
        public string[] GetAllClients()
        {
            object[] tmp = new string[clients.Keys.Count];
            this.clients.Keys.CopyTo(tmp, 0);
            string[] ret = new string[clients.Keys.Count];
            Array.Copy(tmp, 0, ret, 0, clients.Keys.Count);

            tmp = null;
            return ret;
        }

        private long attemptsPause = 5000;
        private readonly IDictionary clients = new Hashtable();
        private volatile ClientAuthenticationStrategy authStrategy = new ClientAuthenticationStrategy();
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException() : base()
        {
        }

        public AuthenticationException(string message) : base(message)
        {
        }

        /// <summary>
        /// The cause's message becomes this exception's message, and the cause is kept as the inner
        /// exception.
        /// </summary>
        public AuthenticationException(Exception cause) : base(cause.Message, cause)
        {
        }
    }

    /// <summary>
    /// Login method names as string constants; the private constructor prevents any instance from
    /// being created.
    /// </summary>
    public sealed class AuthenticationMethods
    {
        public const string NONE = "none";
        public const string PUBLICKEY = "publickey";
        public const string PASSWORD = "password";
        public const string HOSTBASED = "hostbased";
        public const string KBI = "keyboard-interactive";

        private AuthenticationMethods()
        {
        }
    }

}
