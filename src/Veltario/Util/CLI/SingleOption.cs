namespace Veltario.Util.CLI
{
	/// <summary>
	/// <p>Command line option identified by a single name.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class SingleOption : AbstractOption
	{
		/// <summary>Creates a new SingleOption using the specified name,
		/// requirement and position.</summary>
		public SingleOption( string name, bool required, int position ) :
			base( name, required, position )
		{
		}
	}
}
