namespace Veltario.Util.CLI {

	/// <summary>
	/// PairOption is a simple name-value pair option.  The
	/// value of the option is the parameter that follows the
	/// option on the command line.  For instance given:
	/// 
	/// OPTION value
	/// 
	/// Option is the name of the option and value is the value.
	/// </summary>
	///	
	public class PairOption : AbstractOption {
		private readonly string parameter;

		/// <summary>
		/// Initializes the option name, and indicates if it is required.
		/// </summary>
		/// <param name="name">the name of the option</param>
		/// <param name="parameter">the name of the option's parameter</param>
		/// <param name="required">indicates if the option is required</param>
		/// <param name="position">the position in the validate list of options</param>
		public PairOption(string name, string parameter, bool required, int position)
		: base(name, required, position) {
			Assert.ValidString(parameter);
			this.parameter = parameter;
		}
		
		/// <summary>
		/// Returns the name of the parameter
		/// </summary>
		public string Parameter {
			get {
				return parameter;
			}
		}
		
		/// <summary>
		/// Returns a string for the name and parameter of this option
		/// </summary>
		protected override string OptionString {
			get {
				return name + " <" + parameter + ">";
			}
		}
		
		/// <summary>
		/// Returns the value of this option.  In the above case it would
		/// be the parameter of the option.
		/// </summary>
		protected override string OptionFound(Argument arg, ListEnumerator e) {
			base.OptionFound(arg, e);
			e.MoveNext();
			// retrieve the next argument in the list
			Argument param			= e.Current as Argument;
			Assert.IsFalse(param.Parsed, "missing option value");
			param.Parsed					= true;
			return param.Value;
		}		
	}
}
