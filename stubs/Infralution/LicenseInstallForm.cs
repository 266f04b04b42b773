// Stand-in for Infralution.Licensing.LicenseInstallForm (Infralution Licensing System), which
// cannot be had: only the members Ssh.cs and Sftp.cs call. It shows the product, its purchase
// link and a key field, and returns no licence, since the stand-in provider accepts none.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Infralution.Licensing
{
	/// <summary>
	/// The dialog that asks an interactive user for a licence key.
	/// </summary>
	public class LicenseInstallForm : Form
	{
		/// <summary>
		/// Shows the dialog for a product.
		/// </summary>
		/// <returns>the installed licence: always null, no key being accepted.</returns>
		public License ShowDialog(string productName, string purchaseLink, Type type)
		{
			Text = productName + " - licence";
			Size = new Size(420, 200);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Label label = new Label();
			label.Text = "No licence is installed for " + productName + ". Enter a licence key:";
			label.SetBounds(10, 10, 390, 30);
			TextBox key = new TextBox();
			key.SetBounds(10, 45, 390, 20);
			LinkLabel link = new LinkLabel();
			link.Text = purchaseLink;
			link.SetBounds(10, 75, 390, 20);
			link.LinkClicked += delegate { Process.Start(purchaseLink); };
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(230, 120, 80, 25);
			Button cancel = new Button();
			cancel.Text = "Evaluate";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(320, 120, 80, 25);
			Controls.AddRange(new Control[] { label, key, link, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ShowDialog();
			return null;
		}
	}
}
