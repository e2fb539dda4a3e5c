using System;
using System.Runtime.InteropServices;

namespace ZALBENEX.EPANet
{
    /// <summary>
    /// Node parameters that can be read with ENgetnodevalue (EN_ELEVATION ... EN_MAXVOLUME).
    /// </summary>
    public enum NodeValue
    {
        /// <summary>
        /// Elevation
        /// </summary>
        Elevation = 0,

        /// <summary>
        /// Base demand
        /// </summary>
        BaseDemand = 1,

        /// <summary>
        /// Demand time pattern index
        /// </summary>
        Pattern = 2,

        /// <summary>
        /// Emitter coefficient
        /// </summary>
        Emitter = 3,

        /// <summary>
        /// Initial quality
        /// </summary>
        InitQual = 4,

        /// <summary>
        /// Source quality
        /// </summary>
        SourceQual = 5,

        /// <summary>
        /// Source pattern index
        /// </summary>
        SourcePat = 6,

        /// <summary>
        /// Source type
        /// </summary>
        SourceType = 7,

        /// <summary>
        /// Initial water level in tank
        /// </summary>
        TankLevel = 8,

        /// <summary>
        /// Actual demand (computed)
        /// </summary>
        Demand = 9,

        /// <summary>
        /// Hydraulic head (computed)
        /// </summary>
        Head = 10,

        /// <summary>
        /// Pressure (computed)
        /// </summary>
        Pressure = 11,

        /// <summary>
        /// Actual quality (computed)
        /// </summary>
        Quality = 12,

        /// <summary>
        /// Mass flow rate per minute of a chemical source (computed)
        /// </summary>
        SourceMass = 13
    }

    /// <summary>
    /// Link parameters that can be read with ENgetlinkvalue (EN_DIAMETER ... EN_ENERGY).
    /// </summary>
    public enum LinkValue
    {
        /// <summary>
        /// Diameter
        /// </summary>
        Diameter = 0,

        /// <summary>
        /// Length
        /// </summary>
        Length = 1,

        /// <summary>
        /// Roughness coefficient
        /// </summary>
        Roughness = 2,

        /// <summary>
        /// Minor loss coefficient
        /// </summary>
        MinorLoss = 3,

        /// <summary>
        /// Initial link status
        /// </summary>
        InitStatus = 4,

        /// <summary>
        /// Initial pipe roughness, pump speed or valve setting
        /// </summary>
        InitSetting = 5,

        /// <summary>
        /// Bulk reaction coefficient
        /// </summary>
        KBulk = 6,

        /// <summary>
        /// Wall reaction coefficient
        /// </summary>
        KWall = 7,

        /// <summary>
        /// Flow rate (computed)
        /// </summary>
        Flow = 8,

        /// <summary>
        /// Flow velocity (computed)
        /// </summary>
        Velocity = 9,

        /// <summary>
        /// Head loss (computed)
        /// </summary>
        HeadLoss = 10,

        /// <summary>
        /// Actual link status (computed)
        /// </summary>
        Status = 11,

        /// <summary>
        /// Pipe roughness, pump speed or valve setting (computed)
        /// </summary>
        Setting = 12,

        /// <summary>
        /// Energy expended in kilowatts (computed)
        /// </summary>
        Energy = 13
    }

    /// <summary>
    /// The EPANET 2 toolkit functions the mainline analysis calls. Each returns the toolkit's
    /// error code: 0 for success, 1 to 6 for warnings, 100 and above for errors.
    /// </summary>
    public static class UnsafeNativeMethods
    {
        private const string EpanetDll = "epanet2.dll";

        /// <summary>
        /// Opens the toolkit with an input file, a report file and an optional binary output file
        /// (empty: none).
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int ENopen(string inpFile, string rptFile, string outFile);

        /// <summary>
        /// Runs a complete hydraulic analysis.
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int ENsolveH();

        /// <summary>
        /// Number of network components of the given type.
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int ENgetcount(CountType code, out int count);

        /// <summary>
        /// A parameter of the node with the given 1-based index.
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int ENgetnodevalue(int index, NodeValue code, out float value);

        /// <summary>
        /// A parameter of the link with the given 1-based index.
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int ENgetlinkvalue(int index, LinkValue code, out float value);

        /// <summary>
        /// Closes the toolkit and frees its memory.
        /// </summary>
        [DllImport(EpanetDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int ENclose();
    }

    /// <summary>
    /// An error reported by the EPANET toolkit.
    /// </summary>
    public class EpanetException : Exception
    {
        /// <summary>
        /// The toolkit's error code.
        /// </summary>
        public int ErrorCode { get; }

        public EpanetException(int errorCode)
            : base(string.Format("EPANET error {0}", errorCode))
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Throws for a toolkit error code (100 and above). Success (0) and warnings (1 to 6),
        /// after which the results can still be read, pass.
        /// </summary>
        public static void Check(int errorCode)
        {
            if (errorCode >= 100)
                throw new EpanetException(errorCode);
        }
    }
}
