/*
 * Registers the IR_Activate command, which opens the activation form and passes any exception
 * raised while doing so to ZALBENEX_Application.HandleError.
 */
using System;
using Teigha.Runtime;

namespace ZALBENEX
{
    public partial class Commands
    {
        #region License/Activation
        [CommandMethod("IR_Activate")]
        public void Activate()
        {
            try { Activation.ZALBENEX_Activation.ShowActivationForm(); }
            catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
        }
        #endregion License/Activation
    }
}
