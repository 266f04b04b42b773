namespace Veltario.Util.CLI {

	/// <summary>
	/// Base of the command line options: an option has a name, may be required, and is
	/// validated at its position in the list of options (int.MaxValue: after all others).
	/// Parsing takes the first argument not yet taken that the option recognises.
	/// </summary>
	public abstract class AbstractOption : IOption {
		protected readonly string name;
		private readonly bool required;
		private readonly int position;

		protected AbstractOption(string name, bool required, int position) {
			Assert.ValidString(name);
			this.name		= name;
			this.required	= required;
			this.position	= position;
		}

		public bool Required {
			get {
				return required;
			}
		}

		public int Position {
			get {
				return position;
			}
		}

		/// <summary>
		/// Returns the value of this option from the arguments, or null if an optional option
		/// is absent.
		/// </summary>
		/// <exception cref="System.ArgumentException">thrown if a required option is missing</exception>
		public string Parse(ListEnumerator e) {
			e.Reset();
			while(e.MoveNext()) {
				Argument arg		= (Argument)e.Current;
				if(!arg.Parsed && Found(arg.Value)) {
					return OptionFound(arg, e);
				}
			}
			Assert.IsFalse(required, "missing option " + OptionString);
			return null;
		}

		/// <summary>
		/// Returns the option as it is shown in the usage line
		/// </summary>
		protected virtual string OptionString {
			get {
				return name;
			}
		}

		/// <summary>
		/// Returns true if the argument is this option.
		/// </summary>
		protected virtual bool Found(string arg) {
			return arg == name;
		}

		/// <summary>
		/// Takes the argument found for this option and returns the option's value.
		/// </summary>
		protected virtual string OptionFound(Argument arg, ListEnumerator e) {
			arg.Parsed		= true;
			return arg.Value;
		}

		/// <summary>
		/// Returns the option for the usage line, in brackets if it is optional.
		/// </summary>
		public override string ToString() {
			return required ? OptionString : "[" + OptionString + "]";
		}
	}
}
