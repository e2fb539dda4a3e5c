using System;
using System.Runtime.InteropServices;

namespace ZALBENEX.EPANet
{
    /// <summary>
    /// Node parameters that can be read with ENgetnodevalue (the codes the analysis reads).
    /// </summary>
    public enum NodeValue
    {
        /// <summary>
        /// Actual demand (computed)
        /// </summary>
        Demand = 9,

        /// <summary>
        /// Hydraulic head (computed)
        /// </summary>
        Head = 10
    }

    /// <summary>
    /// Link parameters that can be read with ENgetlinkvalue (the codes the analysis reads).
    /// </summary>
    public enum LinkValue
    {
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
        HeadLoss = 10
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
