/*
 * Shows an evaluation notice whose title and target address come from the constructor; Evaluate
 * opens that address and closes the dialog, and both buttons leave a Cancel result.
 */
namespace Veltario.Telnet
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    public partial class FormEvaluate : Form
    {

        public FormEvaluate(string title, string url)
        {
            this.InitializeComponent();
            base.Text = title;
            this.evalUrl = url;
        }

        /// <summary>
        /// The constructor always overwrites this initial value with its url argument.
        /// </summary>
        private string evalUrl = "http://www.vendor.example";

        private void FormEvaluate_Closed(object sender, EventArgs e)
        {

        }

        private void evalBtn_Click(object sender, EventArgs e)
        {
            Process.Start(evalUrl);
            base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            
        }
    }
}
