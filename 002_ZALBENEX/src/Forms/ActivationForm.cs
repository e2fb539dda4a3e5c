/*
 * Shows license activation controls for a TurboActivate instance passed in by the caller, and
 * keeps the controls in step with the license state. checkButtons asks ta.IsGenuine for the
 * current state, copies the outcome into ZALBENEX_Application.isGenuine, and then enables or
 * disables the controls. The constructor and the activate and deactivate handlers call it after
 * they act on the license. Activation first tries ExtendTrial with the typed code, swallowing any
 * exception, and then runs CheckAndSavePKey and Activate.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using wyDay.TurboActivate;

namespace ZALBENEX.Forms
{
    public partial class ActivationForm : Form
    {
        TurboActivate ta;
        IsGenuineResult gr;
        bool isGenuine;

        public ActivationForm(TurboActivate _ta)
        {
            InitializeComponent();
            
            this.ta = _ta;
            this.checkButtons();
        }

        private void txtActivationCode_TextChanged(object sender, EventArgs e)
        {
            // The button is enabled once the text reaches 34 characters; nothing here disables it
            // again if the text gets shorter.
            if (this.txtActivationCode.Text.Length >= 34)
                this.btnActivate.Enabled = true;
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // first extend the trial
            try { ta.ExtendTrial(this.txtActivationCode.Text, TA_Flags.TA_VERIFIED_TRIAL); }
            catch (Exception) { }

            checkButtons();

            // If the key is rejected, the form stays open and the next checkButtons call leaves
            // activation available.
            if (ta.CheckAndSavePKey(this.txtActivationCode.Text, TA_Flags.TA_USER))
            {
                ta.Activate(null);
                Active.WriteMessage("License Valid for: ?? Days");
                this.Hide();
            }

            checkButtons();
        }

        private void btnDeactivate_Click(object sender, EventArgs e)
        {
            ta.Deactivate(false);
            checkButtons();
        }
        private void checkButtons()
        {
            gr = ta.IsGenuine(0, 0, true, false);
            // Three outcomes count as genuine here: Genuine, GenuineFeaturesChanged and
            // InternetError.
            isGenuine = gr == IsGenuineResult.Genuine || gr == IsGenuineResult.GenuineFeaturesChanged ||  // must check for GenuineFeaturesChanged here too
                        gr == IsGenuineResult.InternetError;
            ZALBENEX_Application.isGenuine = isGenuine;

            if (isGenuine)
            {
                btnDeactivate.Enabled = true;
                btnActivate.Enabled = false;
                txtActivationCode.Enabled = false;
            }
            else
            {
                btnDeactivate.Enabled = false;
                btnActivate.Enabled = true;
                // The trial button is enabled in this branch, but the designer sets it invisible,
                // so it stays hidden.
                btnTrialExtension.Enabled = true;
                txtActivationCode.Enabled = true;

            }
        }

        private void btnTrialExtension_Click(object sender, EventArgs e)
        {
            ta.ExtendTrial(this.txtActivationCode.Text, TA_Flags.TA_VERIFIED_TRIAL);
        }

    }
}
