// Stand-in for the BricsCAD .NET API (Bricscad.Windows ribbon): plain in-memory objects the host can list and
// run. BricsCAD can't be had here.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Bricscad.Windows
{
    /// <summary>Gives the plug-in the host's ribbon.</summary>
    public static partial class ComponentManager
    {
        private static readonly RibbonControl ribbon = new RibbonControl();

        /// <summary>The host's ribbon.</summary>
        public static RibbonControl Ribbon => ribbon;
    }

    /// <summary>The ribbon: its tabs.</summary>
    public partial class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
    }

    /// <summary>A ribbon tab: its panels.</summary>
    public partial class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    /// <summary>A ribbon panel showing a source.</summary>
    public partial class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    /// <summary>The items of a ribbon panel.</summary>
    public partial class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    /// <summary>Base of ribbon items.</summary>
    public partial class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A ribbon item that runs a command handler.</summary>
    public partial class RibbonCommandItem : RibbonItem
    {
        /// <summary>The parameter of the command (the program stores the command text).</summary>
        public object CommandParameter { get; set; }

        /// <summary>The handler run when the item is pressed (Execute gets the item).</summary>
        public ICommand CommandHandler { get; set; }
    }

    /// <summary>A ribbon button.</summary>
    public partial class RibbonButton : RibbonCommandItem
    {
        /// <summary>Whether ImagePath names a file (true) or a resource (false).</summary>
        public bool ExternalImage { get; set; }
        public string ImagePath { get; set; }

        /// <summary>Presses the button: runs CommandHandler.Execute(this) when a handler is set and can execute.</summary>
        internal bool Press()
        {
            var handler = CommandHandler;
            if (handler == null || !handler.CanExecute(this)) return false;
            handler.Execute(this);
            return true;
        }
    }

    /// <summary>A row break between ribbon items.</summary>
    public partial class RibbonRowBreak : RibbonItem
    {
    }
}
