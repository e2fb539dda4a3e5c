namespace ZALBENEX.EPANet
{
    /// <summary>
    /// Object types that can be counted in a project.
    /// </summary>
    public enum CountType
    {
        /// <summary>
        /// Node (Junction and Tank)
        /// </summary>
        Node = 0,

        /// <summary>
        /// Tank
        /// </summary>
        Tank = 1,

        /// <summary>
        /// Pipe, Pump, and Valve
        /// </summary>
        Link = 2,

        /// <summary>
        /// Pattern
        /// </summary>
        Pattern = 3,

        /// <summary>
        /// Curve
        /// </summary>
        Curve = 4,

        /// <summary>
        /// Control
        /// </summary>
        Control = 5
    }

    /// <summary>
    /// Node types.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Junction node.
        /// </summary>
        Junction = 0,

        /// <summary>
        /// Reservoir node.
        /// </summary>
        Reservoir = 1,

        /// <summary>
        /// Tank or Pond node.
        /// </summary>
        Tank = 2
    }

    /// <summary>
    /// Link status values.
    /// </summary>
    public enum LinkStatus
    {
        /// <summary>
        /// Link is closed.
        /// </summary>
        Closed = 0,

        /// <summary>
        /// Link is open.
        /// </summary>
        Open = 1
    }

    /// <summary>
    /// Tank mixing models.
    /// </summary>
    public enum MixType
    {
        /// <summary>
        /// Complete mix model.
        /// </summary>
        Mix1 = 0,

        /// <summary>
        /// Two compartment mixing model.
        /// </summary>
        Mix2 = 1,

        /// <summary>
        /// First in first out mixing model.
        /// </summary>
        Fifo = 2,

        /// <summary>
        /// Last in first out mixing model.
        /// </summary>
        Lifo = 3
    }

    /// <summary>
    /// Water quality source types.
    /// </summary>
    public enum SourceType
    {
        /// <summary>
        /// Concentration Source.
        /// </summary>
        Concen = 0,

        /// <summary>
        /// Mass inflow booster source.
        /// </summary>
        Mass = 1,

        /// <summary>
        /// Setpoint booster source.
        /// </summary>
        SetPoint = 2,

        /// <summary>
        /// Flow-paced booster source.
        /// </summary>
        FlowPaced = 3
    }

    /// <summary>
    /// Control types.
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// Low level control.
        /// </summary>
        LowLevel = 0,

        /// <summary>
        /// High level control.
        /// </summary>
        HiLevel = 1,

        /// <summary>
        /// Timer control.
        /// </summary>
        Timer = 2,

        /// <summary>
        /// Time of day control.
        /// </summary>
        TimeOfDay = 3
    }

    /// <summary>
    /// Quality types to analyze.
    /// </summary>
    public enum QualType
    {
        /// <summary>
        /// Quality analysis will not be done.
        /// </summary>
        None = 0,

        /// <summary>
        /// Chemical quality analysis will be done.
        /// </summary>
        Chem = 1,

        /// <summary>
        /// Quality analysis will be done for water age.
        /// </summary>
        Age = 2,

        /// <summary>
        /// Trace analysis will be done for the percent of flow from a source node.
        /// </summary>
        Trace = 3
    }

    /// <summary>
    /// Level of hydraulic status reporting.
    /// </summary>
    public enum StatusLevel
    {
        /// <summary>
        /// No status report will be generated.
        /// </summary>
        None = 0,

        /// <summary>
        /// A normal report will be generated.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// A full report will be generated.
        /// </summary>
        Full = 2
    }

    /// <summary>
    /// Time statistic types for reporting.
    /// </summary>
    public enum TstatType
    {
        /// <summary>
        /// A detailed description of q(ality) for every node every time step.
        /// </summary>
        None = 0,

        /// <summary>
        /// A table of time-averages for each node.
        /// </summary>
        Average = 1,

        /// <summary>
        /// A table of the minimum values for each node.
        /// </summary>
        Minimum = 2,

        /// <summary>
        /// A table of the maximum values for each node.
        /// </summary>
        Maximum = 3,

        /// <summary>
        /// A table of the max-min values for each node.
        /// </summary>
        Range = 4
    }

    /// <summary>
    /// Other Misc options that can be used for a project.
    /// </summary>
    public enum MiscOption
    {
        /// <summary>
        /// maximum iterations for hydraulic solution.
        /// </summary>
        MaxTrials = 0,

        /// <summary>
        /// hydraulic solution accuracy level.
        /// </summary>
        Accuracy = 1,

        /// <summary>
        /// hydraulic solution change tolerance in units of flow or head.
        /// </summary>
        Tolerance = 2,

        /// <summary>
        /// Exponent for discharge rate vs. pressure.
        /// </summary>
        EmitExpon = 3,

        /// <summary>
        /// Demand multiplier.
        /// </summary>
        DemandMult = 4
    }

    /// <summary>
    /// Save File type.
    /// </summary>
    [System.Flags]
    public enum SaveOptions
    {
        /// <summary>
        /// None = 00
        /// </summary>
        None = 0,

        /// <summary>
        /// Save to .inp .rpt files = 01
        /// </summary>
        SaveToFile = 1,

        /// <summary>
        /// Save With Initial Flow = 10
        /// </summary>
        InitFlow = 10
    }
}
