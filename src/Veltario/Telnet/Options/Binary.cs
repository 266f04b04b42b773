/*
 * Defines the Binary telnet option by setting the inherited OptionCode to 0 in its constructor.
 */
namespace Veltario.Telnet.Options
{
	/// <summary>
	/// <p>Binary option as defined in RFC 856.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class Binary : TelnetOption
	{
		/// <summary>Constructs a binary telnet option.</summary>
		public Binary()
		{
			OptionCode = 0;
		}
	}
}
