using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Selection filters for the ZALBENEX objects, built on the entity type (DXF 0) and the XData
    /// application names (DXF 1001), grouped with DXF -4 operators. A filter for block references
    /// starts with (0, "INSERT"), because FuzzyEntity reads its first value to decide whether it
    /// ranks blocks or curves; every other filter passes curves only when given to FuzzyEntity.
    /// </summary>
    public static class ZALBENEX_SelectionFilter
    {
        const int CODE_TYPE = 0;
        const int CODE_OPERATOR = -4;

        const string INSERT = "INSERT";
        const string LWPOLYLINE = "LWPOLYLINE";
        const string SPLINE = "SPLINE";
        const string MULTILEADER = "MULTILEADER";

        /// <summary> The filters the commands select with. </summary>
        public enum Filter
        {
            /// <summary> Any block reference. </summary>
            Blocks,
            /// <summary> Pipe labels (MLeaders) and designator blocks. </summary>
            IrrigationLabels,
            /// <summary> Pipe curves: polylines and splines carrying PIPE. </summary>
            IrrigationPolys,
            /// <summary> Lateral pipe polylines (sprinkler, shrub and tree laterals). </summary>
            LateralPolys,
            /// <summary> Mainline pipe polylines. </summary>
            MainlinePolys,
            /// <summary> Point of connection blocks (RESERVOIR). </summary>
            POCBlocks,
            /// <summary> Remote control valve blocks (RCVALVE). </summary>
            RCVBlocks,
            /// <summary> Remote control valve blocks and designator blocks. </summary>
            RCVsAndDesignators,
            /// <summary> Sprinkler blocks. </summary>
            SprinklerBlocks,
            /// <summary> Sprinkler blocks and remote control valve blocks, the ends of laterals. </summary>
            SprinklerValveBlocks,
            /// <summary> Valve blocks holding zone data (RCVALVE). </summary>
            ValveBlocks
        }

        /// <summary>
        /// Returns the selection filter for one of the ZALBENEX object groups.
        /// </summary>
        public static SelectionFilter SelectionFilter(Filter filter)
        {
            switch (filter)
            {
                case Filter.Blocks:
                    return new SelectionFilter(new TypedValue[] { new TypedValue(CODE_TYPE, INSERT) });

                case Filter.IrrigationLabels:
                    return new SelectionFilter(new TypedValue[]
                    {
                        new TypedValue(CODE_OPERATOR, "<OR"),
                        new TypedValue(CODE_TYPE, MULTILEADER),
                        new TypedValue(CODE_OPERATOR, "<AND"),
                        new TypedValue(CODE_TYPE, INSERT),
                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.DESIGNATOR),
                        new TypedValue(CODE_OPERATOR, "AND>"),
                        new TypedValue(CODE_OPERATOR, "OR>")
                    });

                case Filter.IrrigationPolys:
                    return TypeWithAnyApp(new[] { LWPOLYLINE, SPLINE }, ZALBENEX_AppName.PIPE);

                case Filter.LateralPolys:
                    return TypeWithAnyApp(new[] { LWPOLYLINE }, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE,
                        ZALBENEX_AppName.SHRUB_LATERAL_PIPE, ZALBENEX_AppName.TREE_LATERAL_PIPE);

                case Filter.MainlinePolys:
                    return PipeFilter(ZALBENEX_AppName.MAIN_PIPE);

                case Filter.POCBlocks:
                    return BlockFilter(ZALBENEX_AppName.RESERVOIR);

                case Filter.RCVBlocks:
                case Filter.ValveBlocks:
                    return BlockFilter(ZALBENEX_AppName.RCVALVE);

                case Filter.RCVsAndDesignators:
                    return TypeWithAnyApp(new[] { INSERT }, ZALBENEX_AppName.RCVALVE, ZALBENEX_AppName.DESIGNATOR);

                case Filter.SprinklerBlocks:
                    return BlockFilter(ZALBENEX_AppName.SPRINKLER);

                case Filter.SprinklerValveBlocks:
                    return TypeWithAnyApp(new[] { INSERT }, ZALBENEX_AppName.SPRINKLER, ZALBENEX_AppName.RCVALVE);

                default:
                    throw new System.ArgumentOutOfRangeException(nameof(filter));
            }
        }

        /// <summary>
        /// Objects of any type carrying XData under any of the given application names.
        /// </summary>
        public static SelectionFilter AllAppNamesFilter(string[] appNames)
        {
            var values = new TypedValueList();
            values.Add(CODE_OPERATOR, "<OR");
            foreach (string appName in appNames)
            {
                values.Add(XData.CODE_APPNAME, appName);
            }
            values.Add(CODE_OPERATOR, "OR>");
            return new SelectionFilter(values);
        }

        /// <summary>
        /// Objects of any type carrying XData under the application name.
        /// </summary>
        public static SelectionFilter AppNameFilter(string appName)
        {
            return new SelectionFilter(new TypedValue[] { new TypedValue(XData.CODE_APPNAME, appName) });
        }

        /// <summary>
        /// Lightweight polylines carrying XData under the application name.
        /// </summary>
        public static SelectionFilter PipeFilter(string appName)
        {
            return new SelectionFilter(new TypedValue[]
            {
                new TypedValue(CODE_TYPE, LWPOLYLINE),
                new TypedValue(XData.CODE_APPNAME, appName)
            });
        }

        /// <summary>
        /// Block references carrying XData under the application name; starts with (0, "INSERT").
        /// </summary>
        public static SelectionFilter BlockFilter(string appName)
        {
            return new SelectionFilter(new TypedValue[]
            {
                new TypedValue(CODE_TYPE, INSERT),
                new TypedValue(XData.CODE_APPNAME, appName)
            });
        }

        /// <summary>
        /// Objects of one of the entity types that carry XData under one of the application names.
        /// A single block type stays the first value, so FuzzyEntity still sees (0, "INSERT").
        /// </summary>
        private static SelectionFilter TypeWithAnyApp(string[] entityTypes, params string[] appNames)
        {
            var values = new List<TypedValue>();
            values.AddRange(AnyOf(CODE_TYPE, entityTypes));
            values.AddRange(AnyOf(XData.CODE_APPNAME, appNames));
            return new SelectionFilter(values.ToArray());
        }

        /// <summary>
        /// One value as it is, several values inside an OR group.
        /// </summary>
        private static List<TypedValue> AnyOf(int code, string[] values)
        {
            var output = new List<TypedValue>();
            if (values.Length == 1)
            {
                output.Add(new TypedValue(code, values[0]));
                return output;
            }
            output.Add(new TypedValue(CODE_OPERATOR, "<OR"));
            foreach (string value in values)
            {
                output.Add(new TypedValue(code, value));
            }
            output.Add(new TypedValue(CODE_OPERATOR, "OR>"));
            return output;
        }
    }
}
