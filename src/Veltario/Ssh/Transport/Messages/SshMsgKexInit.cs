namespace Veltario.Ssh.Transport.Messages
{
using System.Text;
using System;
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_KEXINIT message.
/// </summary>
public sealed class SshMsgKexInit : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 20;
    
    private const int COOKIE_LENGTH = 16;
    
    /// <summary>The creator that can restore a <code>SshMsgKexInit</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));  
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data) { return new SshMsgKexInit(data); }
    
    private byte[] m_cookie      = new byte[COOKIE_LENGTH];
    private string[] m_kexAlgorithms = new string[0];
    private string[] m_serverHostKeyAlgorithms = new string[0];
    private string[] m_clientServerEncAlgs = new string[0];
    private string[] m_serverClientEncAlgs = new string[0];
    private string[] m_clientServerMacAlgs = new string[0];
    private string[] m_serverClientMacAlgs = new string[0];
    private string[] m_clientServerCmpAlgs = new string[0];
    private string[] m_serverClientCmpAlgs = new string[0];
    private string[] m_clientServerLangs = new string[0];
    private string[] m_serverClientLangs = new string[0];
    private bool m_firstKexPktFollows = false;
    private long m_reserved = 0;
    private byte[] m_restoredData = null;
    
    /// <summary>
    /// Constructs a new instance. This constructor generates a 16-byte random
    /// array according to RFC 4253.
    /// </summary>
    public SshMsgKexInit() : base(TYPE)
    {
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(m_cookie);
    }
    
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="data">the source data</param>
    /// <exception cref="System.ArgumentException">if <code>data</code>
    /// in invalid</exception>
    public SshMsgKexInit(byte[] data) : base(TYPE)
    {
        this.m_restoredData = data;
        
        SshMemoryReader reader = new SshMemoryReader(data);
        try
        {
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            reader.ReadFully(this.m_cookie);
            this.m_kexAlgorithms = reader.ReadNameList();
            this.m_serverHostKeyAlgorithms = reader.ReadNameList();
            this.m_clientServerEncAlgs = reader.ReadNameList();
            this.m_serverClientEncAlgs = reader.ReadNameList();
            this.m_clientServerMacAlgs = reader.ReadNameList();
            this.m_serverClientMacAlgs = reader.ReadNameList();
            this.m_clientServerCmpAlgs = reader.ReadNameList();
            this.m_serverClientCmpAlgs = reader.ReadNameList();
            this.m_clientServerLangs = reader.ReadNameList();
            this.m_serverClientLangs = reader.ReadNameList();
            this.m_firstKexPktFollows = reader.ReadBoolean();
            this.m_reserved = reader.ReadUint32();
        }
        catch (Exception e)
        {
            throw new ArgumentException(e.Message, e);
        }
    }
    
    /// <summary>
    /// A 16-byte random array associated with this message.
    /// </summary>
    public byte[] Cookie { get { return this.m_cookie; } }
    
    /// <summary>The key exchange algorithms.</summary>
    public string[] KexAlgorithms { 
        get { return this.m_kexAlgorithms; } 
        set { this.m_kexAlgorithms = value; }
    }
    
    /// <summary>A list of supported server host key algorithms. The values
    /// of this list may be used as the <code>SignatureAlgorithm</code>
    /// parameter.
    /// </summary>
    public string[] ServerHostKeyAlgorithms {
        get { return this.m_serverHostKeyAlgorithms; } 
        set { this.m_serverHostKeyAlgorithms = value; }
    }
    
    /// <summary>Encryption algorithms used from client to server.</summary>
    public string[] ClientServerEncryptionAlgorithms {
        get { return this.m_clientServerEncAlgs; }
        set { this.m_clientServerEncAlgs = value; }
    }
    
    /// <summary>Encryption algorithms used from server to client.</summary>
    public string[] ServerClientEncryptionAlgorithms {
        get { return this.m_serverClientEncAlgs; }
        set { this.m_serverClientEncAlgs = value; }
    }
    
    /// <summary>Message authentication code algorithms used from client to server.</summary>
    public string[] ClientServerMacAlgorithms {
        get { return this.m_clientServerMacAlgs; }
        set { this.m_clientServerMacAlgs = value; }
    }
    
    /// <summary>Message authentication code algorithms used from server to client.</summary>
    public string[] ServerClientMacAlgorithms {
        get { return this.m_serverClientMacAlgs; }
        set { this.m_serverClientMacAlgs = value; }
    }
    
    /// <summary>Compression algorithms used from client to server.</summary>
    public string[] ClientServerCompressionAlgorithms {
        get { return this.m_clientServerCmpAlgs; }
        set { this.m_clientServerCmpAlgs = value; }
    }
    
    /// <summary>Compression algorithms used from server to client.</summary>
    public string[] ServerClientCompressionAlgorithms {
        get { return this.m_serverClientCmpAlgs; }
        set { this.m_serverClientCmpAlgs = value; }
    }
    
    /// <summary>Names of languages used from client to server.</summary>
    public string[] ClientServerLanguages {
        get { return this.m_clientServerLangs; }
        set { this.m_clientServerLangs = value; }
    }
    
    /// <summary>Names of languages used from server to client.</summary>
    public string[] ServerClientLanguages {
        get { return this.m_serverClientLangs; }
        set { this.m_serverClientLangs = value; }
    }
    
    /// <summary>Indicates that first kex packet follows.</summary>
    public bool FirstKexPacketFollows {
        get { return this.m_firstKexPktFollows; }
        set { this.m_firstKexPktFollows = value; }
    }
    
    /// <summary>Must be <code>0</code>.</summary>
    public long Reserverd {
        get { return this.m_reserved; }
        set { this.m_reserved = value; }
    }

    /// <summary>
    /// Returns a byte representation of this message.
    /// </summary>
    /// <returns>a byte representation of this message</returns>
    public override byte[] ToArray()
    {
        if (this.m_restoredData == null)
        {
            SshMemoryWriter writer = new SshMemoryWriter();
            try
            {
                writer.WriteByte(this.type);
                writer.Write(this.m_cookie);
                writer.WriteNameList(this.m_kexAlgorithms);
                writer.WriteNameList(this.m_serverHostKeyAlgorithms);
                writer.WriteNameList(this.m_clientServerEncAlgs);
                writer.WriteNameList(this.m_serverClientEncAlgs);
                writer.WriteNameList(this.m_clientServerMacAlgs);
                writer.WriteNameList(this.m_serverClientMacAlgs);
                writer.WriteNameList(this.m_clientServerCmpAlgs);
                writer.WriteNameList(this.m_serverClientCmpAlgs);
                writer.WriteNameList(this.m_clientServerLangs);
                writer.WriteNameList(this.m_serverClientLangs);
                writer.WriteBoolean(this.m_firstKexPktFollows);
                writer.WriteUint32(this.m_reserved);
                this.m_restoredData = writer.ToArray();
            }
            catch (System.IO.IOException)
            {
                return new byte[0];
            }
        }
        return this.m_restoredData;
    }

    /// <summary>
    /// Returns a string representation of this message.
    /// </summary>
    /// <returns>a string representation of this message</returns>
    public override string ToString() 
    {
        System.Text.StringBuilder buffer = new System.Text.StringBuilder();
        buffer.Append("SSH_MSG_KEXINIT");
        buffer.Append(", kex algorithms: ").Append(Arr2Str(this.m_kexAlgorithms));
        buffer.Append(", server host key algorithms: ").Append(Arr2Str(this.m_serverHostKeyAlgorithms));
        buffer.Append(", client-server encryption algorithms: ").Append(Arr2Str(this.m_clientServerEncAlgs));
        buffer.Append(", server-client encryption algorithms: ").Append(Arr2Str(this.m_serverClientEncAlgs));
        buffer.Append(", client-server mac algorithms: ").Append(Arr2Str(this.m_clientServerMacAlgs));
        buffer.Append(", server-client mac algorithms: ").Append(Arr2Str(this.m_serverClientMacAlgs));
        buffer.Append(", client-server compression algorithms: ").Append(Arr2Str(this.m_clientServerCmpAlgs));
        buffer.Append(", server-client compression algorithms: ").Append(Arr2Str(this.m_serverClientCmpAlgs));
        buffer.Append(", client-server languages: ").Append(Arr2Str(this.m_clientServerLangs));
        buffer.Append(", server-client languages: ").Append(Arr2Str(this.m_serverClientLangs));
        buffer.Append(", first kex packet follows: ").Append(this.m_firstKexPktFollows);
        buffer.Append(", reserved: ").Append(this.m_reserved);
        return buffer.ToString();
    }
    
    private string Arr2Str(string[] names)
    {
        StringBuilder buffer = new StringBuilder();
        foreach (string name in names)
            buffer.Append(name).Append(", ");
        if (buffer.Length > 2)
            buffer.Remove(buffer.Length - 2, 2);
        return buffer.ToString();
    }
}

}
