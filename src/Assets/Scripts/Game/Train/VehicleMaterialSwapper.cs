/*
 * Swaps every listed sprite renderer between a moving material and an idle material as a vehicle
 * starts and finishes a path. Train gathers these components from its carriages as
 * IVehicleMoveReactor handlers.
 */
using UnityEngine;

public class VehicleMaterialSwapper : MonoBehaviour, IVehicleMoveReactor {
    public Material MaterialMoving;
    public Material MaterialIdle;

    public SpriteRenderer[] Renderers = new SpriteRenderer[0];

    public void PathBegin(Transform[] _data) {
        for (int i = Renderers.Length - 1; i >= 0; i--) {
            Renderers[i].material = MaterialMoving;
        }
    }

    public void PathDone(Transform[] _data) {
        for (int i = Renderers.Length - 1; i >= 0; i--) {
            Renderers[i].material = MaterialIdle;
        }
    }

    public void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation) { }
}
