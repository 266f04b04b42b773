namespace Veltario.Telnet
{
    using System.ComponentModel;
    using System.Windows.Forms;
    
    
    public partial class FormEvaluate
    {
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required by the Windows Form Designer
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Creates the controls: the message, the Evaluate button (opens the product's web page)
        /// and the Cancel button (closes the dialog).
        /// </summary>
        private void InitializeComponent()
        {
            this.evalBtn = new Button();
            this.cancelBtn = new Button();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(296, 48);
            this.label1.Text = "This is an evaluation version. Press Evaluate to visit the product's web page.";
            // 
            // evalBtn
            // 
            this.evalBtn.Location = new System.Drawing.Point(152, 72);
            this.evalBtn.Name = "evalBtn";
            this.evalBtn.Size = new System.Drawing.Size(75, 23);
            this.evalBtn.Text = "&Evaluate";
            this.evalBtn.Click += new System.EventHandler(this.evalBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(233, 72);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.Text = "&Cancel";
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // FormEvaluate
            // 
            this.AcceptButton = this.evalBtn;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(320, 107);
            this.Controls.AddRange(new Control[] { this.label1, this.evalBtn, this.cancelBtn });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEvaluate";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Closed += new System.EventHandler(this.FormEvaluate_Closed);
            this.ResumeLayout(false);
        }


        private Button evalBtn;

        private Button cancelBtn;

        private Label label1;
    }
}
