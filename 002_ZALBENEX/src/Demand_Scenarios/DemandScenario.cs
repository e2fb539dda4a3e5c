using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Hydraulic;

namespace ZALBENEX.Demand_Scenarios
{
    /// <summary>
    /// A named set of node demands for the mainline analysis, kept as one Xrecord under its name
    /// in the drawing's ZALBENEX_DEMAND_SCENARIOS dictionary.
    /// </summary>
    /// <remarks>
    /// Xrecord layout: the node count (Int16), then five values per node: node ID (Text), X, Y, Z
    /// of its position (Real) and its demand (Real). The network matches demands to its nodes by
    /// position, so the position is kept with the ID.
    /// </remarks>
    public class DemandScenario
    {
        private const int ValuesPerNode = 5;

        public string Name { get; private set; }
        public List<HydraulicNode> Demands { get; private set; }

        public DemandScenario(string name, List<HydraulicNode> demands)
        {
            Name = name;
            Demands = demands ?? new List<HydraulicNode>();
        }

        /// <summary>
        /// Rebuilds a scenario from the Xrecord SaveToNOD wrote; values that do not make up a whole
        /// node are ignored.
        /// </summary>
        public DemandScenario(string name, Xrecord record)
        {
            Name = name;
            Demands = new List<HydraulicNode>();

            TypedValueList data = record?.Data;
            if (data == null || data.Count == 0)
                return;

            for (int i = 1; i + ValuesPerNode <= data.Count; i += ValuesPerNode)
            {
                var position = new Point3d(ToDouble(data[i + 1]), ToDouble(data[i + 2]), ToDouble(data[i + 3]));
                var node = new HydraulicNode(position)
                {
                    ID = data[i].Value?.ToString() ?? "",
                    Demand = ToDouble(data[i + 4])
                };
                Demands.Add(node);
            }
        }

        /// <summary>
        /// Writes the scenario into the active drawing, replacing one of the same name.
        /// </summary>
        public void SaveToNOD()
        {
            var data = new TypedValueList();
            data.Add(DxfCode.Int16, (short)Demands.Count);
            foreach (HydraulicNode node in Demands)
            {
                data.Add(DxfCode.Text, node.ID ?? "");
                data.Add(DxfCode.Real, node.Position.X);
                data.Add(DxfCode.Real, node.Position.Y);
                data.Add(DxfCode.Real, node.Position.Z);
                data.Add(DxfCode.Real, node.Demand);
            }
            Active.AddXrecordToNamedDictionary(ZALBENEX_Strings.ZALBENEX_DEMAND_SCENARIOS, Name, data);
        }

        public override string ToString()
        {
            return Name;
        }

        private static double ToDouble(TypedValue value)
        {
            return System.Convert.ToDouble(value.Value);
        }
    }
}
