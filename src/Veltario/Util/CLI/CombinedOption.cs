/*
 * Accepts one argument made of several one-character flags, each of which must appear in the
 * option's name; the option is always required.
 */
using System;

namespace Veltario.Util.CLI
{

	/// <summary>
	/// <p>Required command line option made of several single character
	/// flags combined in one argument.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class CombinedOption : SingleOption
	{
		/// <summary>Creates a new required CombinedOption using the specified
		/// flags and position.</summary>
		public CombinedOption( string name, int position ) :
			base( name, true, position )
		{
		}

		/// <summary>Checks that every flag in the argument is a known one.</summary>
		protected override bool Found( string arg )
		{
			// An empty argument skips the loop and counts as found; with name "abc", the argument
			// "ca" passes every check.
			for ( int i = 0; i < arg.Length; i++ )
			{
				Assert.IsTrue( ( name.IndexOf( arg[i] ) >= 0 ), "unknown option" );
			}
			return true;
		}
	}
}
