using System.Collections;
using System.Linq;

namespace Veltario.Util.CLI {

	/// <summary>
	/// Parses command line arguments against a list of options and holds each option's value.
	/// The options are validated in the order of their positions; an argument that no option
	/// takes is an error.
	/// </summary>
	public class CommandLine {
		private readonly IOption[] options;
		private readonly Hashtable values	= new Hashtable();

		public CommandLine(IOption[] options) {
			Assert.NotNull(options);
			this.options		= (IOption[])options.Clone();
		}

		/// <summary>
		/// Parses the arguments.
		/// </summary>
		/// <exception cref="System.ArgumentException">thrown if a required option is missing or
		/// an argument is not understood</exception>
		public string[] Arguments {
			set {
				Assert.NotNull(value);
				values.Clear();
				ArrayList args		= new ArrayList();
				foreach(string arg in value) {
					args.Add(new Argument(arg));
				}
				ListEnumerator e	= new ListEnumerator(args);
				foreach(IOption option in options.OrderBy(o => o.Position)) {
					values[option]	= option.Parse(e);
				}
				foreach(Argument arg in args) {
					Assert.IsTrue(arg.Parsed, "unknown argument " + arg.Value);
				}
			}
		}

		/// <summary>
		/// Returns the value of the option, or null if it was not given.
		/// </summary>
		public string this[IOption option] {
			get {
				return (string)values[option];
			}
		}

		/// <summary>
		/// Returns the usage line listing all options.
		/// </summary>
		public override string ToString() {
			string[] parts		= new string[options.Length];
			for(int i = 0; i < options.Length; i++) {
				parts[i]		= options[i].ToString();
			}
			return string.Join(" ", parts);
		}
	}
}
