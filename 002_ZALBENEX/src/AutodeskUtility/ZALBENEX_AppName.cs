namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Registered application names under which ZALBENEX stores its XData. Every name contains
    /// "ZALBENEX" (XData.IsZALBENEXObject looks for it), none contains the per-valve prefix
    /// "ZALBENEX-V-" (found by substring), and none holds a selection-filter wildcard, because the
    /// names go into 1001 filter entries. Several names can sit on one entity, so all are distinct.
    /// </summary>
    public static class ZALBENEX_AppName
    {
        #region Pipes
        /// <summary> Every pipe curve; holds the pipe definition ID. </summary>
        public const string PIPE = "ZALBENEX_PIPE";
        /// <summary> Mainline pipes; holds the pipe definition ID. </summary>
        public const string MAIN_PIPE = "ZALBENEX_MAIN_PIPE";
        /// <summary> Sprinkler lateral pipes; holds the pipe definition ID. </summary>
        public const string SPRINKLER_LATERAL_PIPE = "ZALBENEX_SPRINKLER_LATERAL_PIPE";
        /// <summary> Shrub drip lateral pipes. </summary>
        public const string SHRUB_LATERAL_PIPE = "ZALBENEX_SHRUB_LATERAL_PIPE";
        /// <summary> Tree drip lateral pipes. </summary>
        public const string TREE_LATERAL_PIPE = "ZALBENEX_TREE_LATERAL_PIPE";
        /// <summary> Poly drip pipes (splines). </summary>
        public const string POLYDRIP_PIPE = "ZALBENEX_POLYDRIP_PIPE";
        /// <summary> Flow assigned to a poly drip area. </summary>
        public const string POLYDRIP_FLOW = "ZALBENEX_POLYDRIP_FLOW";
        /// <summary> Sleeve pipes. </summary>
        public const string SLEEVE_PIPE = "ZALBENEX_SLEEVE_PIPE";
        /// <summary> On a sleeve: handle of the pipe it contains. </summary>
        public const string CONTAINED_PIPE = "ZALBENEX_CONTAINED_PIPE";
        /// <summary> On a pipe: handle of the sleeve around it. </summary>
        public const string CONTAINER_SLEEVE = "ZALBENEX_CONTAINER_SLEEVE";
        /// <summary> Pipe ID kept as a real number on laterals. </summary>
        public const string IDT_PIPE = "ZALBENEX_IDT_PIPE";
        /// <summary> Controller wire runs. </summary>
        public const string CONTROL_WIRE = "ZALBENEX_CONTROL_WIRE";
        #endregion

        #region Sprinklers
        /// <summary> Sprinkler block references (and sprinkler block definitions). </summary>
        public const string SPRINKLER = "ZALBENEX_SPRINKLER";
        /// <summary> Sprinkler definition data stored on a sprinkler block definition. </summary>
        public const string SPRINKLER_DEF = "ZALBENEX_SPRINKLER_DEF";
        /// <summary> Sprinkler index kept beside the sprinkler ID. </summary>
        public const string IDT_INDEX = "ZALBENEX_IDT_INDEX";
        /// <summary> On a sprinkler: handle of its design arc. </summary>
        public const string RADIUS_HANDLE = "ZALBENEX_RADIUS_HANDLE";
        /// <summary> On a design arc: handle of its sprinkler. </summary>
        public const string SPRINKLER_HANDLE = "ZALBENEX_SPRINKLER_HANDLE";
        /// <summary> Hydraulic node data of a sprinkler. </summary>
        public const string SPRINKLERNODE = "ZALBENEX_SPRINKLERNODE";
        #endregion

        #region Valves and Controllers
        /// <summary> Every valve block reference. </summary>
        public const string VALVE = "ZALBENEX_VALVE";
        /// <summary> Remote control valves: flow, size and designator handle. </summary>
        public const string RCVALVE = "ZALBENEX_RCVALVE";
        /// <summary> Valves on the mainline that are not remote control valves. </summary>
        public const string MAINVALVE = "ZALBENEX_MAINVALVE";
        /// <summary> Valve definition data. </summary>
        public const string VALVE_DEFINITION = "ZALBENEX_VALVE_DEFINITION";
        /// <summary> Controller station of a valve. </summary>
        public const string STATION_ID = "ZALBENEX_STATION_ID";
        /// <summary> Designator blocks. </summary>
        public const string DESIGNATOR = "ZALBENEX_DESIGNATOR";
        /// <summary> On a designator or label: handle of its valve. </summary>
        public const string VALVEID_HANDLE = "ZALBENEX_VALVEID_HANDLE";
        /// <summary> Controller block references. </summary>
        public const string CONTROLLER = "ZALBENEX_CONTROLLER";
        #endregion

        #region Hydraulics
        /// <summary> Points of connection (EPANET reservoirs). </summary>
        public const string RESERVOIR = "ZALBENEX_RESERVOIR";
        /// <summary> Points of connection taking part in the analysis. </summary>
        public const string ACTIVE_POC = "ZALBENEX_ACTIVE_POC";
        /// <summary> EPANET node data. </summary>
        public const string EPANET_NODE = "ZALBENEX_EPANET_NODE";
        /// <summary> Demand stored on a node. </summary>
        public const string EPANET_DEMAND = "ZALBENEX_EPANET_DEMAND";
        /// <summary> Pressure stored on a node. </summary>
        public const string EPANET_PRESSURE = "ZALBENEX_EPANET_PRESSURE";
        /// <summary> Hydraulic results stored on a link. </summary>
        public const string HYDRO_PROPS = "ZALBENEX_HYDRO_PROPS";
        /// <summary> Flow arrow block references. </summary>
        public const string FLOW_ARROW = "ZALBENEX_FLOW_ARROW";
        /// <summary> On a link: handle of its flow arrow. </summary>
        public const string ARROW_HANDLE = "ZALBENEX_ARROW_HANDLE";
        #endregion

        #region Labels
        /// <summary> Pipe labels (MLeaders). </summary>
        public const string PIPE_LABEL = "ZALBENEX_PIPE_LABEL";
        /// <summary> On a pipe: handle of its label. </summary>
        public const string LABEL_HANDLE = "ZALBENEX_LABEL_HANDLE";
        /// <summary> Pipe property blocks. </summary>
        public const string PIPE_PROP_BLOCK = "ZALBENEX_PIPE_PROP_BLOCK";
        /// <summary> On a link: handle of its pipe property block. </summary>
        public const string PROP_HANDLE = "ZALBENEX_PROP_HANDLE";
        /// <summary> Link label blocks. </summary>
        public const string LINK_LABEL_BLOCK = "ZALBENEX_LINK_LABEL_BLOCK";
        /// <summary> On a link: handle of its link label. </summary>
        public const string LINK_LABEL_HANDLE = "ZALBENEX_LINK_LABEL_HANDLE";
        /// <summary> Node label blocks. </summary>
        public const string NODE_LABEL_BLOCK = "ZALBENEX_NODE_LABEL_BLOCK";
        /// <summary> On a node: handle of its node label. </summary>
        public const string NODE_LABEL_HANDLE = "ZALBENEX_NODE_LABEL_HANDLE";
        #endregion
    }
}
