namespace Veltario.Ssh
{
	/// <summary>
	/// An SSH message: its type byte and its wire form (the packet payload).
	/// </summary>
	public abstract class Message
	{
		/// <summary>
		/// Creates a message of the given type.
		/// </summary>
		protected Message(byte type)
		{
			this.type = type;
		}

		/// <summary>The message type, the first byte of the payload.</summary>
		public byte Type
		{
			get { return type; }
		}

		/// <summary>
		/// Returns the payload of this message.
		/// </summary>
		public abstract byte[] ToArray();

		/// <summary>
		/// Restores a message from its payload.
		/// </summary>
		public delegate Message Restorer(byte[] data);

		/// <summary>
		/// Restores the messages of one type; a transport decodes the payloads it receives with
		/// the creators registered for their type.
		/// </summary>
		public class Creator
		{
			/// <summary>
			/// Creates the creator of the messages of a type.
			/// </summary>
			public Creator(byte type, Restorer restorer)
			{
				Veltario.Util.Assert.NotNull(restorer);
				this.type = type;
				this.restorer = restorer;
			}

			/// <summary>The type of the messages restored.</summary>
			public byte Type
			{
				get { return type; }
			}

			/// <summary>
			/// Restores a message from its payload.
			/// </summary>
			public Message Restore(byte[] data)
			{
				return restorer(data);
			}

			private readonly byte type;
			private readonly Restorer restorer;
		}

		/// <summary>The message type.</summary>
		protected byte type;
	}
}
