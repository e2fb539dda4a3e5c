/*
 * Hydraulic link for sprinkler piping that also carries the ID of a downstream sprinkler, which
 * every constructor starts as ObjectId.Null.
 */
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.Hydraulic
{
    public class SprinklerLink : HydraulicLink
    {
        public ObjectId DownStreamSprinkID { get; set; }

        
        public SprinklerLink(Pipe myPipe, Point3d upstreamPoint, Point3d downstreamPoint) : base(myPipe, upstreamPoint, downstreamPoint)
        {
            DownStreamSprinkID = ObjectId.Null;
        }
        public SprinklerLink(Pipe myPipe, HydraulicNode upstreamNode, HydraulicNode downstreamNode, int id) : base(myPipe, upstreamNode, downstreamNode, id)
        {
            DownStreamSprinkID = ObjectId.Null;
        }
        public SprinklerLink(ObjectId id) : base(id)
        {
            DownStreamSprinkID = ObjectId.Null;
        }
        /// <summary>
        /// Builds from an existing link, taking only its pipe and both of its nodes.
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
