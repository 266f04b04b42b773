using System;

namespace Veltario.Ssh.Connection.Channels
{
   /// <summary>
   /// Holds the session request types.
   /// </summary>
   public sealed class SessionRequests
   {
      /// <summary>
      /// Terminal allocation request name/type.
      /// </summary>
      public const string TERMINAL="pty-req";
      /// <summary>
      /// X11 availability/destination request type/name.
      /// </summary>
      public const string X11="x11-req";
      /// <summary>
      /// Environment variables request type/name.
      /// </summary>
      public const string ENV="env";
      /// <summary>
      /// Shell start request type/name.
      /// </summary>
      public const string SHELL="shell";
      /// <summary>
      /// Command execution request type/name.
      /// </summary>
      public const string EXEC="exec";
      /// <summary>
      /// Subsystem execution request type/name.
      /// </summary>
      public const string SUBSYSTEM="subsystem";
      /// <summary>
      /// Window changing request type/name.
      /// </summary>
      public const string WINDOW_CHANGE="window-change";
      /// <summary>
      /// Flow control proposal request type/name.
      /// </summary>
      public const string FLOW_CONTROL="xon-xoff";
      /// <summary>
      /// Signal request type/name.
      /// </summary>
      public const string SIGNAL="signal";
      private SessionRequests()
      {
      }
   }
}
