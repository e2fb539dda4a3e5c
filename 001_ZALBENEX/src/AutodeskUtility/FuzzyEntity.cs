using System;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using ZALBENEX;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.AutodeskUtility
{
	/// <summary>
	/// Picks a single AutoCAD entity from a point.  Object Id and the picked point are recorded.
	/// </summary>
	public class FuzzyEntity
	{
		/// <summary>
		/// Select entities near the point
		/// </summary>
		/// <param name="pt">World cordinate point for selection</param>
		/// <param name="filter"></param>
		/// <param name="fuzz">Optional world distance for selection window. 0 uses the default fuzz value</param>
		public FuzzyEntity( Point3d pt, SelectionFilter filter, double fuzz = 0.0 )
		{
			// sets the published point to the picked point
			Point = pt;

			// A zero fuzz means the caller wants the default window size, so any caller-chosen
			// nonzero value is kept as is.
			if ( fuzz == 0.0 )
			{
				fuzz = Active.Fuzz();
			}

			Editor editor = Active.Editor;
			// The window is a square of side 2 * fuzz centred on the point; with fuzz 0.5 at
			// (10,10) it spans (9.5,9.5) to (10.5,10.5). Z is not offset.
			Vector3d offset = new Vector3d( fuzz, fuzz, 0 );
			Point3d p1 = pt - offset;
			Point3d p2 = pt + offset;

			// Select a window of entities
			PromptSelectionResult pickset = editor.SelectCrossingWindow( p1, p2, filter );

			if ( pickset.Status == PromptStatus.OK )
			{
				if ( pickset.Value.Count > 0 ) // took first entity in list
				{
					// Only the first filter entry is checked, so the block branch is taken only
					// when the filter starts with an entity type of "INSERT".
					var targetIsBlock = filter.GetFilter()[0].Value.Equals( "INSERT" );

					// A locked transaction is used because the entities are read from the active
					// document.
					using ( Transaction trans = Active.Document.TransactionManager.StartLockedTransaction() )
					{
						if ( targetIsBlock )
						{
							// find the closest block insertion
							var blockRef = trans.GetObject( pickset.Value.GetObjectIds()[ 0 ], OpenMode.ForRead ) as BlockReference;

							if ( blockRef != null )
							{
								// Blocks are ranked by distance to their insertion point, not to
								// their geometry.
								var resultPoint = blockRef.Position;
								ObjId = pickset.Value.GetObjectIds()[ 0 ];
								double minDist = pt.DistanceTo( resultPoint );

								for ( var i = 1; i < pickset.Value.Count; i++ )
								{
									var loopRef = trans.GetObject( pickset.Value.GetObjectIds()[ i ], OpenMode.ForRead ) as BlockReference;

									// Strict less-than keeps the earliest entity in the selection
									// set when two distances tie.
									if ( pt.DistanceTo( loopRef.Position ) < minDist )
									{
										blockRef = loopRef;
										ObjId = loopRef.ObjectId;
										resultPoint = loopRef.Position;
										minDist = pt.DistanceTo( resultPoint );
									}
								}

								// Point becomes the insertion point of the chosen block; if the
								// first entity is not a block reference, Point keeps the picked
								// point and ObjId stays unset.
								Point = resultPoint;
							}

							trans.Commit();

							// Returning here keeps the curve search below from running on block
							// references.
							return;
						}

						// find the closest curve
						var baseObject = trans.GetObject( pickset.Value.GetObjectIds()[ 0 ], OpenMode.ForRead ) as Curve;
						ObjId = pickset.Value.GetObjectIds()[ 0 ];
						// Passing true extends the curve, so the nearest point may lie on its
						// extension rather than on the curve itself.
						Point3d closestPt = baseObject.GetClosestPointTo( pt, true );
						double distanceToClosest = pt.DistanceTo( closestPt );

						// conpare to subsequent curves in set
						for ( var j = 1; j < pickset.Value.Count; j++ )
						{
							var checkCurve = trans.GetObject( pickset.Value.GetObjectIds()[ j ], OpenMode.ForRead ) as Curve;

							if ( pt.DistanceTo( checkCurve.GetClosestPointTo( pt, true ) ) < distanceToClosest )
							{
								baseObject = checkCurve;
								closestPt = checkCurve.GetClosestPointTo( pt, true );
								distanceToClosest = pt.DistanceTo( closestPt );
								ObjId = checkCurve.ObjectId;
							}
						}

						// Point is moved from the picked point onto the nearest curve.
						Point = closestPt;

						trans.Commit();
					}
				}
			}
		}

		public ObjectId ObjId { get; set; }
		public Point3d Point { get; set; }
	}
}
