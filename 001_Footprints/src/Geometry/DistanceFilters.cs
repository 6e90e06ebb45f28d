/*
 * Closure that checks points against a distance limit from a rectangle's centre, passing a boolean
 * along from call to call.
 */
namespace Geometry {
    using System;
    
    internal static class DistanceFilters {
        
        [System.Serializable()]
        internal class PointDistanceFilter : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, System.Tuple<double, double>, bool> {
            
            public FGLOBAL.FRECTD rectThis;
            
            public double maxdist;
            
            internal PointDistanceFilter(FGLOBAL.FRECTD rectThis, double maxdist) {
                this.rectThis = rectThis;
                this.maxdist = maxdist;
            }
            
            /// <summary>
            /// The incoming flag is kept only when the point is strictly farther than maxdist from
            /// rectThis.center. A point exactly at maxdist returns false. Chained calls that start
            /// from true stay true only if every point is far.
            /// </summary>
            public override bool Invoke(bool far_out, System.Tuple<double, double> point) {
                if ((FGLOBAL.GEOMCALC.GetDistanceBetweenPoints(rectThis.center, point) > maxdist)) {
                    return far_out;
                }
                else {
                    return false;
                }
            }
        }
    }
}
