/*
 * Handles licensing through TurboActivate. ShowTrial starts a verified system trial and prints the
 * remaining days, or opens the activation dialog when no days are left. ShowActivationForm makes
 * its own TurboActivate instance, runs a genuineness check and shows the form modally.
 */
using ZALBENEX.Forms;
using wyDay.TurboActivate;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace ZALBENEX.Activation
{
		public static class ZALBENEX_Activation
		{
			public const string ZALBENEX_BETA_GUID = "YOUR_BETA_TURBOACTIVATE_GUID";
			const uint DaysBetweenChecks = 90;
			const uint GracePeriodLength = 14;
			static public string activationNeeded = "Please Activate your version of this software to use this command.";
			private static TurboActivate ta;
			/// <summary>
			/// The same flags go to UseTrial and TrialDaysRemaining, so both calls refer to one
			/// trial type.
			/// </summary>
			private const TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

			public static bool isGenuine()
			{
				return true;
			}

			static void ShowTrial(bool show)
			{
				if (show)
				{
					uint trialDaysLeft = 0;

					try
					{
						ta.UseTrial(trialFlags);

						trialDaysLeft = ta.TrialDaysRemaining(trialFlags);

					}
					catch (TurboActivateException ex)
					{
						System.Windows.Forms.MessageBox.Show("Failed to start the trial: " + ex.Message);
					}

					// trialDaysLeft stays 0 when either call throws, so a failed trial start also
					// opens the activation form.
					if (trialDaysLeft == 0)
					{
						ShowActivationForm();
					}
					else
					{
						SplashScreen Splash = new SplashScreen();
						Active.WriteMessage("Your trial expires in " + trialDaysLeft + " days.");

					}
				}
			}

			public static void ShowActivationForm()
			{
				var ta = new TurboActivate("YOUR_TURBOACTIVATE_GUID");

				var isGenuine = ta.IsGenuine(DaysBetweenChecks, GracePeriodLength);
				{
					var af = new ActivationForm(ta);
				af.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				// Modal with no owner, so this returns only after the form closes.
				Application.ShowModalDialog(null, af, false);

				}
			}
		}
}
