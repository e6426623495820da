/*
 * Draws the attached unit path's gizmos in the editor while the object is selected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitPathMono : MonoBehaviour
{
    #region Vars
    public UnitPath Path = new UnitPath();
    #endregion

    #region Methods
    void OnDrawGizmosSelected()
    {
        Path.DrawGizmos();
    }
    #endregion
}
