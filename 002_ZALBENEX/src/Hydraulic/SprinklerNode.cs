/*
 * Represents a hydraulic node placed at a bare point or at a sprinkler, taking elevation from the
 * position's Z and demand from the sprinkler's flow. Its pressure comes either from SPRINKLERNODE
 * extended data or from another node. SaveTypedValueList writes that extended data in the layout
 * the reader expects.
 */
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;

namespace ZALBENEX.Hydraulic
{
    public class SprinklerNode : HydraulicNode
    {
        public ObjectId SprinkID { get; set; }
        public double CalculatedFlow { get; set; }

        public SprinklerNode(Teigha.Geometry.Point3d position)
        {
            this.Position = position;
            Elevation = position.Z;
            Demand = 0.0;
            HydraulicLength = 0.0;
            SprinkID = ObjectId.Null;
            CalculatedFlow = 0.0;
        }

        public SprinklerNode(Sprinkler spk)
        {
            this.Position = spk.Position;
            Elevation = spk.Position.Z;
            Demand = spk.Flow;
            HydraulicLength = 0.0;
            SprinkID = spk.ObjID;
            this.ObjId = spk.ObjID;
            CalculatedFlow = 0.0;

            if(XData.HasAppName(ObjId, ZALBENEX_AppName.SPRINKLERNODE))
            {
                TypedValueList tvl = XData.ReadXData(ObjId, ZALBENEX_AppName.SPRINKLERNODE);
                // Index 2 is Pressure in the layout SaveTypedValueList writes: application name,
                // elevation, pressure, calculated flow.
                this.Pressure = (double)tvl[2].Value;
            }
        }

        public SprinklerNode(Sprinkler spk, HydraulicNode node)
        {
            Position = spk.Position;
            Elevation = spk.Position.Z;
            // Copies pressure from an existing node instead of reading extended data.
            Pressure = node.Pressure;
            Demand = spk.Flow;
            HydraulicLength = 0.0;
            SprinkID = spk.ObjID;
            ObjId = spk.ObjID;
            CalculatedFlow = 0.0;
        }

        public TypedValueList SaveTypedValueList()
        {
            return new TypedValueList()
            { 
                { XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLERNODE },
                { XData.CODE_REAL, Elevation },
                { XData.CODE_REAL, Pressure },
                { XData.CODE_REAL, CalculatedFlow }
            };
        }
    }
}
