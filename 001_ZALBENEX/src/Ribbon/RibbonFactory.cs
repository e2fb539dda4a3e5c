/*
 * Builds or reuses a ribbon tab and panel holding two buttons that open the irrigation palettes.
 * The constructor finds a tab whose title and id both match, ignoring case, or creates and adds
 * one. CreateIrrigationRibbon then adopts an existing panel with the same title or builds a new
 * one with its buttons. Each button stores command text that the shared command handler sends to
 * the document when clicked.
 */
using ZALBENEX.Properties;
using Autodesk.Windows;

namespace ZALBENEX.Ribbon
{
    public class RibbonFactory
    {
        //reference needed objects
        private RibbonControl _ribbonControl;
        private RibbonTab _ribbonTab;
        private RibbonPanel _ribbonPanel;
        private RibbonPanelSource _panelSource;

        private const string TAB_TITLE = "Raindrop Irrigation Tools";
        private const string TAB_ID = "RD_Custom_Tab";
        private const string PANEL_TITLE = "Irrigation Tools";


        //constructor
        public RibbonFactory(RibbonControl rbControl)
        {
            _ribbonControl = rbControl;
            _ribbonTab = GetExistingIrrigationRibbon();

            //create ribbon tab if needed
            if (_ribbonTab == null)
            {
                _ribbonTab = new RibbonTab();
                _ribbonTab.Title = TAB_TITLE;
                _ribbonTab.Id = TAB_ID;
                _ribbonControl.Tabs.Add(_ribbonTab);
            }
        }

        //creates the panel if needed with its buttons
        public void CreateIrrigationRibbon()
        {
            // Returning early when the panel exists keeps repeated calls from adding duplicate
            // panels and buttons.
            if (GetExistingIrrigationRibbonPanel()) return;

            _panelSource = new RibbonPanelSource();
            _panelSource.Title = PANEL_TITLE;

            _ribbonPanel = new RibbonPanel();
            _ribbonPanel.Source = _panelSource;

            _ribbonTab.Panels.Add(_ribbonPanel);
            
            // The command text is stored with a trailing space, and the handler appends another
            // before sending it.
            var ribBtn = MakeAcadButton("Show Irrigation Tool Palette", "IRRIGATIONTOOLS ", Resources.Logo);
            var ribProps = MakeAcadButton("Show Irrigation Properties Palette", "IR_PROPPALETTE ", Resources.information);

            _panelSource.Items.Add(ribBtn);
            _panelSource.Items.Add(new RibbonRowBreak());
            _panelSource.Items.Add(ribProps);
            
        }
        
        private RibbonButton MakeAcadButton(string txt, string cmd, System.Drawing.Bitmap resImage = null)
        {
            var ribBtn = new RibbonButton();

            ribBtn.Text = txt;
            ribBtn.CommandParameter = cmd;

            // Without an image the button shows text only; otherwise the image is scaled to 16 and
            // 32 pixels for small and large display.
            if (resImage != null)
            {
                ribBtn.ShowImage = true;
                ribBtn.Image = Utililty.GetButtonBitmap(resImage, 16, 16);
                ribBtn.LargeImage = Utililty.GetButtonBitmap(resImage, 32, 32);
            }

            ribBtn.ShowText = true;
            ribBtn.CommandHandler = new RibbonCommandHelper();

            return ribBtn;

        }

        private bool GetExistingIrrigationRibbonPanel()
        {
            foreach (RibbonPanel ribPanel in _ribbonTab.Panels)
                if (ribPanel.Source.Title.ToUpper() == PANEL_TITLE.ToUpper())
                {
                    _ribbonPanel = ribPanel;
                    _panelSource = ribPanel.Source;
                    return true;
                }

            return false;
        }

        private RibbonTab GetExistingIrrigationRibbon()
        {
            foreach (RibbonTab ribTab in _ribbonControl.Tabs)
                if (ribTab.Title.ToUpper() == TAB_TITLE.ToUpper() && ribTab.Id.ToUpper() == TAB_ID.ToUpper())
                    return ribTab;

            return null;
        }
    }
}
