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


        private Button evalBtn;

        private Button cancelBtn;

        private Label label1;
    }
}
