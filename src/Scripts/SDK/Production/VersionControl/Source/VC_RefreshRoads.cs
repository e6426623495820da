/*
 * On upgrade, adds back any initial point missing from the road, the path or both, as the pack
 * selects, then rebuilds it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Road;

public class VCRefreshRoads : VCReactor<VCRefreshRoads.VersionUpdateInfo> {
    protected override void ApplyPack( Player _player, VersionUpdateInfo _pack ) {
        if (_pack.Road) {
            RefreshRoad(TheRoad.Instance);
        }
        if (_pack.Path) {
            RefreshRoad(Path.Instance);
        }
    }

    void RefreshRoad(RoadBase _road) {
        if(_road==null) return;
        foreach (RoadPoint p in _road.InitPoints) {
            // Points are matched by address, so existing points keep their current state.
            if (!_road.Points.ContainsKey(RoadBase.PointAddress(p.Point))) {
                _road.AddPoint(new RoadPoint(p, _road));
            }
        }
        _road.ReBuild();
    }


    [System.Serializable]
    public class VersionUpdateInfo : VCPackBase {
        public bool Road;
        public bool Path;
    }
}
