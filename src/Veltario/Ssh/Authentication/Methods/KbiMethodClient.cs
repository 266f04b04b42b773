using System;
using Veltario.Ssh.Authentication.Messages;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Methods
{
	/// <summary> 
	/// The keyboard-interactive method client.
	/// </summary>
	public class KbiMethodClient:MethodClient
	{
		/// <summary> 
		/// Constructs the client.
		/// 
		/// </summary>
		/// <param name="silent">to establish a silent connection.
		/// </param>
		public KbiMethodClient(bool silent)
		{
			this.silent = silent;
		}
		
		/// <summary> 
		/// Gets the method name.
		/// 
		/// </summary>
		/// <returns> the method name.
		/// </returns>
		/// <summary> The method name.</summary>
		public override string Name
		{
			get{ return "keyboard-interactive";}
		}

		/// <summary>
		///  Gets whether or not the client is silent.
		/// </summary>
		public bool IsSilent
		{
			get{ return silent;}
		}

		/// <summary> 
		/// Tries to authenticate the connected user.
		/// 
		/// </summary>
		/// <param name="user">the user credentials.
		/// </param>
		/// <param name="serviceName">the name of the service being authenticated.
		/// </param>
		/// <param name="client">to access the transport layer and SSH services.
		/// </param> 
		public override void Authenticate(User user, string serviceName,
			Authentication client)
		{
			Veltario.Util.Assert.NotNull(user);
			Veltario.Util.Assert.NotNull(serviceName);
			Veltario.Util.Assert.NotNull(client);
            
			client.RegisterMessage(SshMsgUserauthInfoRequest.CREATOR);
            
			if (silent)
				doSilent(user, serviceName, client);
			else
				doNormal(user, serviceName, client);
		}

		private void doNormal(User user, string serviceName,
			Authentication client)
		{
			KbiRequest request=new KbiRequest("",new string[0]);
			Message message=new SshMsgUserauthRequest(user.Name, serviceName, Name, request.ToArray());
			Message response=SendAuthenticationRequest(message, client);
 
			assertInfoRequest(response);
           
			try {
				// receive message until a non-request message is received
                SshMsgUserauthInfoRequest last=null;
				while (response is SshMsgUserauthInfoRequest) 
				{
					last=(SshMsgUserauthInfoRequest)response;
					string[] answers=getResponses(last);
					message = new SshMsgUserauthInfoResponse(answers);
					response = SendAuthenticationRequest(message, client);
				}			
			}
			catch (Exception ex) {
				throw new AuthenticationException(ex);
			}
           
			AssertSuccess(response);
		}

		private string[] getResponses(SshMsgUserauthInfoRequest last)
		{
			SshMsgUserauthInfoRequest.Prompt[] prompts = last.Prompts;

			// gets the user to respond to the prompts
			string[] answers = new string[prompts.Length];
			for (int i = 0; i < prompts.Length; i++)
			{
				Console.Write(prompts[i].PromptLine);
				answers[i]=Console.ReadLine();
			}

			return answers;
		}

		private void assertInfoRequest(Message msg)
		{
			if (msg is SshMsgUserauthInfoRequest)
				return;

			throw new AuthenticationException("unexpected server response: " + msg);
		}

		private void doSilent(User user, string serviceName, Authentication client)
		{
            KbiRequest request=new KbiRequest("",new string[0]);
            string username=user.Name;
            Message message=new SshMsgUserauthRequest(username, serviceName,
                Name, request.ToArray());
            Message response=SendAuthenticationRequest(message, client);

            assertInfoRequest(response);

            // done only if a prompt was given by the server
            while (response is SshMsgUserauthInfoRequest) 
			{
                SshMsgUserauthInfoRequest current =
                    (SshMsgUserauthInfoRequest) response;

                message = generateResponse(user,current);
                response = SendAuthenticationRequest(message, client);
            }
            AssertSuccess(response);
		}

		private Message generateResponse(User user, SshMsgUserauthInfoRequest request)
		{
			SshMsgUserauthInfoRequest.Prompt[] prompts = request.Prompts;

            // this is done to satisfy the password method
            if (prompts.Length == 0)
                return new SshMsgUserauthInfoResponse(new string[0]);

			if (prompts.Length > 1)
                throw new AuthenticationException("cannot perform multiple prompt authentication");

			SshMsgUserauthInfoRequest.Prompt prompt=prompts[0];
			string promptLine=prompt.PromptLine;

            // for now bail if prompt is not for a password
			if (promptLine.ToLower().IndexOf("password") < 0)
				throw new AuthenticationException("cannot perform authentication for: " +
					promptLine);

			string[] answers = new string[1];
			answers[0] = user.Password;
            
			return new SshMsgUserauthInfoResponse(answers);
		}

		//
		// Fields
		//

		private readonly bool silent;
	}
}
