using Veltario.Util;

namespace Veltario.Ssh.Util
{
	/// <summary>
	/// Special implementation of a <see cref="Sequence"/> bounded
	/// between 0 and 2<sup>32</sup> - 1.
	///
	/// SSH sequence values vary from 0 to 4,294,967,295.
	/// </summary>
	public sealed class SshSequence : Sequence
	{
		/// <summary>
		/// SSH sequence lower bound value.
		/// </summary>
		public const long LOWER_BOUND = 0;

		/// <summary>
		/// SSH sequence upper bound value.
		/// </summary>
		public const long UPPER_BOUND = 0xFFFFFFFF;

		/// <summary>
		/// Creates a new sequence generator with SSH sequence bounds
		/// defined by <see cref='SshSequence.LOWER_BOUND' /> and
		/// <see cref='SshSequence.UPPER_BOUND' />.
		/// </summary>
		public SshSequence() : base(LOWER_BOUND, UPPER_BOUND)
		{
		}
	}
}
