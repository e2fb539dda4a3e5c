// Stand-in for the wyDay.TurboActivate licensing library. Its licence server can't be had here,
// so this stand-in always refuses: nothing is ever genuine, no key is accepted, and activation,
// deactivation and trials fail with the library's exception. No key is made; nothing can pass it.
using System;

namespace wyDay.TurboActivate
{
    /// <summary>Where a key or trial is stored and how a trial is checked.</summary>
    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 1,
        TA_USER = 2,
        TA_VERIFIED_TRIAL = 16
    }

    /// <summary>The answer of <see cref="TurboActivate.IsGenuine(uint, uint, bool, bool)"/>.</summary>
    public enum IsGenuineResult
    {
        Genuine = 0,
        GenuineFeaturesChanged = 1,
        NotGenuine = 2,
        NotGenuineInVM = 3,
        InternetError = 4
    }

    /// <summary>A licensing call failed.</summary>
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The licence server could not be reached.</summary>
    public class InternetException : TurboActivateException
    {
        public InternetException()
            : base("The licence server can't be reached, so the licence could not be checked.")
        {
        }
    }

    /// <summary>
    /// The licence of one product version. In this stand-in no licence server exists: the product
    /// is never genuine, keys are refused, and every call that would need the server throws
    /// <see cref="InternetException"/>.
    /// </summary>
    public class TurboActivate
    {
        private readonly string versionGuid;

        public TurboActivate(string versionGuid)
        {
            this.versionGuid = versionGuid ?? throw new ArgumentNullException(nameof(versionGuid));
        }

        /// <summary>Always <see cref="IsGenuineResult.NotGenuine"/>: no activation can exist.</summary>
        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline = false, bool offlineShowInetErr = false)
        {
            return IsGenuineResult.NotGenuine;
        }

        /// <summary>Always false: no key can be checked without the licence server, so none is saved.</summary>
        public bool CheckAndSavePKey(string productKey, TA_Flags flags = TA_Flags.TA_USER)
        {
            return false;
        }

        /// <summary>Throws: activation needs the licence server.</summary>
        public void Activate(string extraData = null)
        {
            throw new InternetException();
        }

        /// <summary>Throws: deactivation needs the licence server.</summary>
        public void Deactivate(bool eraseProductKey = false)
        {
            throw new InternetException();
        }

        /// <summary>Throws: a verified trial needs the licence server.</summary>
        public void UseTrial(TA_Flags flags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL, string extraData = null)
        {
            throw new InternetException();
        }

        /// <summary>Throws: extending a trial needs the licence server.</summary>
        public void ExtendTrial(string trialExtension, TA_Flags flags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL)
        {
            throw new InternetException();
        }

        /// <summary>Always 0: no trial was ever started.</summary>
        public uint TrialDaysRemaining(TA_Flags useTrialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL)
        {
            return 0;
        }
    }
}
