using System;
using Bricscad.Windows;
using Bricscad.ApplicationServices;

namespace ZALBENEX.Ribbon
{
    /// <summary>
    /// Finds or creates the irrigation ribbon tab, then adds its panel once, so repeated loads
    /// never duplicate the tab or its buttons.
    /// </summary>
    public class RibbonFactory
    {
        //Tab Definition
        private const string TAB_TITLE = "Raindrop Irrigation Tools";
        private const string TAB_ID = "RD_Custom_Tab";

        //Panel Definition - Could be Manager Panel
        private const string PANEL_TITLE = "Irrigation Tools";

        //Declare variables
        private RibbonControl _ribbonControl;
        private RibbonTab _ribbonTab;
        private RibbonPanel _ribbonPanel;
        private RibbonPanelSource _panelSource;

        //Constructor
        public RibbonFactory(RibbonControl rbControl)
        {
            //Set variable
            _ribbonControl = rbControl;
            // A tab counts as existing only when both title and id match, ignoring case.
            _ribbonTab = GetExistingIrrigationRibbon();

            //Check to see if we already made one
            if (_ribbonTab == null)
            {
                //Create tab
                _ribbonTab = new RibbonTab();
                // Title and id must stay equal to the constants, or the next lookup misses this
                // tab and a second one is added.
                _ribbonTab.Title = TAB_TITLE;
                _ribbonTab.Id = TAB_ID;

                //add to current ribbon
                _ribbonControl.Tabs.Add(_ribbonTab);
            }

        }

        //Creates the ribbon
        public void CreateIrrigationRibbon()
        {

            //Kick out if we already have a panel in the tab
            if (GetExistingIrrigationRibbonPanel()) return;

            //Create Panel
            _panelSource = new RibbonPanelSource();
            // The panel is later found by this title, ignoring case, so renaming it makes a reload
            // add a second panel.
            _panelSource.Title = PANEL_TITLE;
            _ribbonPanel = new RibbonPanel();
            _ribbonPanel.Source = _panelSource;
            _ribbonTab.Panels.Add(_ribbonPanel);

            //Get Buttons
            RibbonButton it = MakeBricsButton("Show Irrigation Tool Palette", "IRRIGATIONTOOLS", "Resources.Logo");
            // Each button's id is its command name, so the two command strings must stay distinct.
            RibbonButton ip = MakeBricsButton("Show Irrigation Properties Palette", "IR_PROPPALETTE", "information.png");

            //Add Buttons
            _panelSource.Items.Add(it);
            // The row break puts the two buttons on separate rows of the panel.
            _panelSource.Items.Add(new RibbonRowBreak());
            _panelSource.Items.Add(ip);
        }


        //Creates Button From Data Sent In
        private RibbonButton MakeBricsButton(string txt, string cmd, string resImage)
        {
            //Create button with info passed in
            RibbonButton rb = new RibbonButton();
            rb.Text = txt;
            rb.CommandParameter = cmd;
            // With ExternalImage false, ImagePath is read as a resource name rather than a file on
            // disk.
            rb.ExternalImage = false;
            rb.ImagePath = resImage;
            rb.CommandHandler = new RibbonCommandHelper();
            rb.Id = cmd;

            //return it
            return rb;
        }


        //Try to find the ribbon panel
        private bool GetExistingIrrigationRibbonPanel()
        {
            //Loop through all ribbon panels
            foreach (RibbonPanel rp in _ribbonTab.Panels)
            {
                //Check if we already created this one
                if (rp.Source.Title.ToUpper() == PANEL_TITLE.ToUpper())
                {
                    //Set form Var and return
                    _ribbonPanel = rp;
                    // Keeps the found panel's source so later additions go to the existing panel,
                    // not a new one.
                    _panelSource = rp.Source;
                    return true;
                }
            }

            //Didn't find it - return false
            return false;
        }


        private RibbonTab GetExistingIrrigationRibbon()
        {
            //Loop through tabs
            foreach (RibbonTab rt in _ribbonControl.Tabs)
            {
                if(rt.Title.ToUpper() == TAB_TITLE.ToUpper() && rt.Id.ToUpper() == TAB_ID.ToUpper())
                {
                    //Return it
                    return rt;
                }
            }

            //Return null
            return null;
        }
    }
}
