/*
 * A hydraulic link that can also hold the drawing id of a sprinkler at its downstream end; every
 * constructor starts that id as null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Hydraulic
{
    public class SprinklerLink : HydraulicLink
    {
        public ObjectId DownStreamSprinkID { get; set; }

        public SprinklerLink(Pipe myPipe, Point3d upstreamPoint, Point3d downstreamPoint)
            : base(myPipe, upstreamPoint, downstreamPoint)
        {
            DownStreamSprinkID = ObjectId.Null;
        }

        public SprinklerLink(Pipe myPipe, HydraulicNode upstreamNode, HydraulicNode downstreamNode, int id)
            : base(myPipe, upstreamNode , downstreamNode , id)
        {
            DownStreamSprinkID = ObjectId.Null;
        }

        public SprinklerLink(ObjectId id)
            : base(id)
        {
            DownStreamSprinkID = ObjectId.Null;
        }

        /// <summary>
        /// Builds from an existing link by taking only its pipe and its two nodes.
        /// </summary>
        public SprinklerLink(HydraulicLink hLink)
        {
            DownStreamSprinkID = ObjectId.Null;
            Pipe = hLink.Pipe;
            DownstreamNode = hLink.DownstreamNode;
            UpstreamNode = hLink.UpstreamNode;
        }
    }
}
