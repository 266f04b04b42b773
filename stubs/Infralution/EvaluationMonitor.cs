// Stand-in for Infralution.Licensing.EvaluationMonitor (Infralution Licensing System), which
// cannot be had: only the members Ssh.cs and Sftp.cs call. It keeps an honest evaluation clock:
// the first use is recorded in a file under the user's application-data folder and the real days
// since then are reported.
using System;
using System.Globalization;
using System.IO;

namespace Infralution.Licensing
{
	/// <summary>
	/// The evaluation clock of a product, identified by its evaluation key.
	/// </summary>
	public class EvaluationMonitor
	{
		/// <summary>
		/// Opens the product's clock, recording now as the first use if there is no record.
		/// </summary>
		public EvaluationMonitor(string productId)
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Infralution");
			string file = Path.Combine(folder, productId + ".eval");
			try
			{
				if (!File.Exists(file))
				{
					Directory.CreateDirectory(folder);
					File.WriteAllText(file, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
				}
				firstUse = DateTime.Parse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				// A first use in the future means the clock was turned back.
				invalid = firstUse > DateTime.UtcNow.AddDays(1);
			}
			catch (Exception)
			{
				invalid = true;
			}
		}

		/// <summary>The whole days since the first use.</summary>
		public int DaysInUse
		{
			get { return invalid ? int.MaxValue : (int)(DateTime.UtcNow - firstUse).TotalDays; }
		}

		/// <summary>Whether the record is unreadable or altered.</summary>
		public bool Invalid
		{
			get { return invalid; }
		}

		private readonly DateTime firstUse;
		private readonly bool invalid;
	}
}
