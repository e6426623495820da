/*
 * A one-cell road at the local origin that copies the main road's settings and builds its mesh in
 * Awake, in the editor too; its hooks do nothing and its price is zero.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Road;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class RoadFragment : RoadBase
{
 

 private void Awake()
 {
  Init(new[] {Vector2.zero});
  var settings = TheRoad.Instance.Settings;
  ReBuild(true,settings);
 }

 protected override void CheckCross(RoadPoint roadPoint)
 {
 }

 protected override void RefreshFlags()
 {
 }

 protected override void EditModeOn()
 {
 }

 protected override void EditModeOff()
 {
 }

 public override void SetTags(RoadPoint roadPoint)
 {
 }

 public override System.Collections.IEnumerator Delete()
 {
  yield break;
 }

 protected override int GetPrice()
 {
  return 0;
 }
}
