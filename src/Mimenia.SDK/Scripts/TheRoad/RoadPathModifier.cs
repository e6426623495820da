/*
 * A path modifier that shifts each path point to the right of its direction of travel, by more on
 * left bends and less on right bends, plus a fixed offset chosen by whether travel runs along x or
 * z.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Util;
using SimplexNoise;

namespace Pathfinding
{
    /// <summary>
    /// Shifts every point of the path sideways, depending on the direction of travel,
    /// so that agents keep to one side of the road.
    /// </summary>
    [System.Serializable]
    public class RoadPathModifier : MonoModifier
    {
        /// <summary>
        /// Added in proportion to how closely travel follows the x axis; the Z field below is added
        /// likewise for travel along z.
        /// </summary>
        public Vector3 AbsoluteOffsetX = new Vector3(0,0.2f,0);
        public Vector3 AbsoluteOffsetZ = new Vector3(0.2f,0,0);
        public float Offset = 0.5f;

        public override ModifierData input { get { return ModifierData.All; } }
        public override ModifierData output { get { return ModifierData.VectorPath | ModifierData.StrictVectorPath; } }

        /// <summary>
        /// Applies the modifier to a path.
        /// Do not call this method, it is called by the Seeker
        /// </summary>
        public override void Apply(Path p, ModifierData source)
        {
            if (p.vectorPath == null)
            {
                Debug.LogWarning("Can't process NULL path (has another modifier logged an error?)");
                return;
            }

            

            List<Vector3> path  = null;
                path = OffsetPath(p.vectorPath);
            if (path != p.vectorPath)
            {
                // The old list goes back to the pool only when a new one has replaced it.
                ListPool<Vector3>.Release(p.vectorPath);
                p.vectorPath = path;
            }
        }

        public List<Vector3> OffsetPath(List<Vector3> path)
        {
            var output = ListPool<Vector3>.Claim();
            // The output holds one more point than the input: the raw first point, then a shifted
            // copy of every point. The input must not be empty.
            output.Add(path[0]);
            for (int i = 0; i < path.Count; i++)
            {
                Vector3 targetPoint;
                if (i == 0) 
                    targetPoint = path.GetClamped(i + 1) - path[i];
                else 
                    targetPoint = path[i] - path[i-1];

                Vector3 straightPoint;
                if (i == 0) 
                    straightPoint = path.GetClamped(i+1) - path.GetClamped(i);
                else 
                    straightPoint = (path.GetClamped(i + 2) - path.GetClamped(i))*0.3f + (path.GetClamped(i + 1) - path.GetClamped(i-1)) * 0.7f;


                targetPoint.Normalize();
                straightPoint.Normalize();

                // (z, 0, -x) is the right-hand perpendicular on the XZ plane: travel along +z
                // gives +x.
                var targetAnigl = new Vector3(targetPoint.z, 0, -targetPoint.x);
                // With d the dot of that perpendicular and the smoothed direction, the factor is 1
                // - 3d for right bends and 1 + 2|d| for left bends: d = 0.2 gives 0.4, d = -0.2
                // gives 1.4, and straight travel gives 1.
                float anglDiff = 1 - Mathf.Max(Vector3.Dot(targetAnigl, straightPoint),0)*3-Mathf.Min(Vector3.Dot(targetAnigl, straightPoint),0)*2;
                
                

                targetPoint =new Vector3(straightPoint.z, 0, -straightPoint.x) * Offset * anglDiff
                             + AbsoluteOffsetX * Mathf.Abs(Vector3.Dot(targetPoint,Vector3.right))
                             + AbsoluteOffsetZ * Mathf.Abs(Vector3.Dot(targetPoint, Vector3.forward));

                output.Add(path[i] + targetPoint);
                
            }

            return output;
        }
    }
}
