using Veltario.Util ;

using AuthenticationFailureMessage=Veltario.Ssh.Authentication.Messages.SshMsgUserauthFailure ;


namespace Veltario.Ssh.Authentication
{
   /// <summary>
   /// Provides information retrieved from <see cref="AuthenticationFailureMessage"/>.
   /// </summary>
   public class RequestFailureException : AuthenticationException 
   {
      private readonly string [] authenticationList ;
      private readonly bool partialSuccess ;
      /// <summary>
      /// Construct object from authentication failure message.
      /// </summary>
      /// <param name="msg">Failure message from which list of continue
      /// authentications and success flag is retrieved.</param>
      public RequestFailureException(AuthenticationFailureMessage msg) 
      {
         Assert.NotNull(msg);
         authenticationList=msg.AuthenticationList;
         partialSuccess=msg.PartialSuccess;
      }
      /// <summary>
      /// List of authentications that can continue.
      /// </summary>
      public string[] AuthenticationList
      {
         get
         {
            return authenticationList ;
         }
      }
      /// <summary>
      /// Flag indicating  that the request was successfully (partial success) completed.
      /// </summary>
      public bool PartialSuccess
      {
         get
         {
            return partialSuccess ;
         }
      }
   }
}
