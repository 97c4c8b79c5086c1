/*
 * Shows whether the software counts as activated and passes a typed code to
 * UsbDongle.Dongle.Activate. The constructor builds the controls, then reads the state; Activate
 * or Enter trims the code, refuses an empty one, and on success reads the state again.
 */
using System;
using System.Windows.Forms;
using OBDAFEN.PubVarFuncs;

namespace OBDAFEN.ActivationControls
{
    /// <summary>
    /// Shows the licence state and hands an activation code to the dongle's activation service.
    /// </summary>
    public class ActivationForm : Form
    {
        private Label lblState;
        private Label lblCode;
        private TextBox txtCode;
        private Button btnActivate;
        private Button btnClose;
        private Label lblResult;

        public ActivationForm()
        {
            InitializeComponent();
            // RefreshState writes lblState, so it must follow InitializeComponent.
            RefreshState();
        }

        /// <summary>Reads the licence state into lblState.</summary>
        private void RefreshState()
        {
            int days = 0;
            // Only a result of 0 counts as activated; the days written back go unused.
            lblState.Text = vmPubVarFuncs.IsLegalSoftware(ref days) == 0
                ? "Licence: activated."
                : "Licence: not activated (no dongle found).";
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // After trimming, a code of only spaces counts as empty and is never sent.
            string code = txtCode.Text.Trim();
            if (code.Length == 0)
            {
                lblResult.Text = "Please enter an activation code.";
                txtCode.Select();
                return;
            }
            if (UsbDongle.Dongle.Activate(code))
            {
                lblResult.Text = "The control is activated.";
                RefreshState();
            }
            else
            {
                lblResult.Text = "The activation code was refused.";
                txtCode.SelectAll();
                txtCode.Select();
            }
        }

        private void InitializeComponent()
        {
            this.lblState = new System.Windows.Forms.Label();
            this.lblCode = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.btnActivate = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblResult = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblState
            // 
            this.lblState.Location = new System.Drawing.Point(12, 12);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(340, 20);
            // 
            // lblCode
            // 
            this.lblCode.Location = new System.Drawing.Point(12, 44);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new System.Drawing.Size(100, 20);
            this.lblCode.Text = "Activation code:";
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(115, 41);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(237, 20);
            this.txtCode.TabIndex = 0;
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(196, 72);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(75, 23);
            this.btnActivate.TabIndex = 1;
            this.btnActivate.Text = "Activate";
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(277, 72);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            // 
            // lblResult
            // 
            this.lblResult.Location = new System.Drawing.Point(12, 104);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new System.Drawing.Size(340, 20);
            // 
            // ActivationForm
            // 
            this.AcceptButton = this.btnActivate;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(364, 134);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.lblCode);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblResult);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
