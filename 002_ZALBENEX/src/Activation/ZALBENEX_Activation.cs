/*
 * Controls access to the software through the TurboActivate library. ShowTrial starts or continues
 * a trial. It then either reports the days left or falls through to the modal activation dialog
 * that ShowActivationForm builds. isGenuine returns true without any check.
 */
using Bricscad.ApplicationServices;
using System.Windows.Forms;
using wyDay.TurboActivate;
using Application = System.Windows.Forms.Application;


namespace ZALBENEX.Activation {
  public static class ZALBENEX_Activation {

    public static string activationNeeded = "Please Activate your version of this software to use this command.";

    public const string ZALBENEX_BETA_GUID = "YOUR_TURBOACTIVATE_BETA_GUID";
    private const uint DaysBetweenChecks = 90;
    private const uint GracePeriodLength = 14;
    private static TurboActivate ta;
    /// <summary>
    /// The same flags go to both UseTrial and TrialDaysRemaining, so both calls refer to one trial
    /// record.
    /// </summary>
    private const TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

    public static bool isGenuine() {
      return true;
    }

    private static void ShowTrial(bool show) {

      if (!show) return;

      //yep, we're trial
      //try to start the trial

      uint daysRemaining = 0;
      try {
        ta.UseTrial(trialFlags);
        daysRemaining = ta.TrialDaysRemaining(trialFlags);
      }
      catch (TurboActivateException ex) {
        MessageBox.Show("Failed to start the trial: " + ex.Message);
      }

      //if the trial has expired, show the activation form
      if (daysRemaining == 0) {
        // Reached both when the trial has run out and when UseTrial or TrialDaysRemaining threw,
        // because daysRemaining then stays 0.
        ShowActivationForm();
      }
      else // the trial is active
      {
        new Forms.SplashScreen();
        Active.WriteMessage("Your trial expires in " + daysRemaining + " days.");
      }
    }

    public static void ShowActivationForm() {
      TurboActivate ta = new TurboActivate("YOUR_TURBOACTIVATE_VERSION_GUID");
      // Checks genuineness with a 90-day interval between checks and a 14-day grace period before
      // the form opens.
      ta.IsGenuine(DaysBetweenChecks, GracePeriodLength, true);
      Forms.ActivationForm af = new Forms.ActivationForm(ta);
      af.StartPosition = FormStartPosition.CenterParent;
      Bricscad.ApplicationServices.Application.ShowModalDialog(null, af, false);
    }
  }
}
