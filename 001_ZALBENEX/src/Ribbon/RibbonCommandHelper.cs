using System.Windows.Input;
using ZALBENEX;
using Bricscad.Windows;

namespace ZALBENEX.Ribbon
{
    public class RibbonCommandHelper : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event System.EventHandler CanExecuteChanged;

        public void Execute(object obj)
        {
            // Anything other than a RibbonButton is ignored; the parameter is sent as typed
            // command text, and the trailing space submits it.
            RibbonButton rb = obj as RibbonButton;
            if (rb != null)
            {
                Active.Document.SendStringToExecute((string)((RibbonCommandItem)rb).CommandParameter + " ", true, false,
                    false);
            }
        }
    }
}
