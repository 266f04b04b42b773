namespace Veltario.Util.CLI {
	
	/// <summary>
	/// An option that may be given under any one of several names.
	/// </summary>
	public class MutualyExclusiveOption : AbstractOption {
		protected const string OR_SIGN		= "|";
		private readonly string[] names;
		
		public MutualyExclusiveOption(string[] names, bool required, int position)
		: base(names[0], required, position) {
			this.names		= (string[])names.Clone();
		}
		
		public string[] Names {
			get {
				return (string[])names.Clone();
			}
		}
		
		/// <summary>
		/// Returns a string listing all names of this option
		/// </summary>
		protected override string OptionString {
			get {
				return string.Join(OR_SIGN, names);
			}
		}
		
		/// <summary>
		/// overridden to consider all supported names.
		/// </summary>
		protected override bool Found(string arg) {
			foreach(string name in names) {
				if(name == arg) {
					return true;
				}
			}
			return false;
		}
	}
}
