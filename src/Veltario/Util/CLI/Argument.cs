namespace Veltario.Util.CLI {

	/// <summary>
	/// One command line argument and whether an option has already taken it.
	/// </summary>
	public class Argument {
		private readonly string value;
		private bool parsed;

		public Argument(string value) {
			Assert.NotNull(value);
			this.value = value;
		}

		/// <summary>
		/// The argument as given on the command line.
		/// </summary>
		public string Value {
			get {
				return value;
			}
		}

		/// <summary>
		/// True once an option has taken this argument.
		/// </summary>
		public bool Parsed {
			get {
				return parsed;
			}
			set {
				parsed = value;
			}
		}
	}
}
