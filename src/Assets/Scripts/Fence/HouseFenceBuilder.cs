/*
 * Builds and tracks fences around houses on the A* grid graph: it traces a ring of nodes around a
 * house's footprint, moves sides of that ring off blocked nodes, spawns a FenceView prefab per
 * tile and turns entrance tiles into animated gates. The fences list is the shared state: AddFence
 * and ReBuild fill tiles through BuildFence, OnClick and DeleteFence select and remove entries,
 * and grid queries such as CheckNodeHasFence and CheckCrossFence scan it. Only fence type and
 * house ID are saved; Deserialize restores bare entries and re-subscribes so that ReBuild
 * recreates the tiles when MapObject raises OnAllCollidersActivated, and that subscription is
 * dropped once every build returns true. Moving agents report steps to OnMobMove, which allows one
 * pending check per agent and opens a gate when the step passes through an entrance tile.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Pathfinding;
using UnityEngine;

#endregion

namespace Mimenia.SDK.Fences
{
    using System = global::System;
    /// <summary>
    /// Scene singleton: Awake stores this object in Instance and registers Serialize and
    /// Deserialize under the "fence" save key.
    /// </summary>
    public class HouseFenceBuilder : MonoBehaviour
    {
        /// <summary>
        /// Tag handed to the confirmation window that the delete button opens.
        /// </summary>
        private const string DeleteTag = "delete_fence";
        public static HouseFenceBuilder Instance;
        public BubbleGroup DeleteButton;
        private readonly List<HouseFence> fences = new List<HouseFence>();
        /// <summary>
        /// One flag per fence side, indexed by casting Direction to byte; a set flag means every
        /// tile on that side moves by one node. Being static it is shared by all instances, and
        /// BuildFence clears it before each of its stages.
        /// </summary>
        private static readonly bool[] directionsShift = new bool[4];

        /// <summary>
        /// Fence the delete button acts on: set by OnClick and DeleteFence(ushort), read by the
        /// parameterless DeleteFence, cleared by DeselectFence.
        /// </summary>
        private HouseFence SelectedFence;
        /// <summary>
        /// Keeps the delete button's click handler from being attached again on every fence click.
        /// </summary>
        private bool deleteHandlerAdded;
        /// <summary>
        /// Fallback entries Deserialize adds when the save holds no "fence" array.
        /// </summary>
        public List<HouseFence> InitFences;
        /// <summary>
        /// Last two house view positions seen by DragFence; their difference is how far tiles move.
        /// ReBuild sets currentPosition back to zero, and both are shared by all houses.
        /// </summary>
        private Vector3 prevPosition;
        private Vector3 currentPosition;

        /// <summary>
        /// Reads the fence type's "coins" filter value as a percentage and returns it as a
        /// fraction: a stored 15 gives 0.15. Returns 0 when the house has no fence entry; an entry
        /// without tiles still yields its bonus.
        /// </summary>
        public float GetCoinBonus(ushort houseID)
        {
            var fence = GetFenceByHouseID(houseID);
            if(fence == null)
                return 0;
            EntityData EnityData = EntityDatabase.instance[fence.FenceID];
            FilterValuesLocalData data = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EnityData);
            float bonus = data.GetValue("coins", (short)0) / 100f;
            return bonus; 
        }

        private void Awake()
        {
            Instance = this;
            PlayerData.SerializationSubscribe<JsonObject>("fence", Serialize, Deserialize);
        }

        /// <summary>
        /// Deserialize calls UnSuscribe before this, so loading twice does not attach the handlers
        /// twice; removing a handler that is not attached does nothing.
        /// </summary>
        private void Suscribe()
        {
            MapObject.OnAllCollidersActivated += InitReBuild;
            GameCamera.OnEmptyClick += OnEmptyClick;
        }

        private void UnSuscribe()
        {
            MapObject.OnAllCollidersActivated -= InitReBuild;
            GameCamera.OnEmptyClick -= OnEmptyClick;
        }

        /// <summary>
        /// Detaches from the static events so they stop calling into a destroyed builder.
        /// </summary>
        private void OnDestroy()
        {
            UnSuscribe();
        }

        private void OnEmptyClick()
        {
            DeselectFence();
        }

        /// <summary>
        /// Selects the fence owning the clicked tile, highlights its bounding rectangle and shows
        /// the delete button over it; a click on a view with no fence clears the selection unless
        /// the delete confirmation is open.
        /// </summary>
        public void OnClick(FenceView target)
        {
            var houseFence = GetHouseFenceByTile(target);
            if (houseFence != null)
            {
                if (!deleteHandlerAdded)
                {
                    // Attached only once, so on confirmation it deletes whatever SelectedFence is
                    // at that moment, not the fence clicked here.
                    DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += () =>
                        {
                            var ui = WindowBase.Open<UIConfirmAction>();
                            ui.Init(() => DeleteFence(), null, DeleteTag);
                            DeleteButton.gameObject.SetActive(false);
                        };
                    deleteHandlerAdded = true;
                }
                // Bounding box of tile positions in x and z. Tiles spanning x 2 to 6 give a middle
                // x of 4 and a highlight width of 6 - 2 + 1 = 5, the +1 letting both end tiles
                // fall inside.
                var minX = float.MaxValue;
                var minZ = float.MaxValue;
                var maxX = float.MinValue;
                var maxZ = float.MinValue;

                foreach (var tile in houseFence.FenceTiles)
                {
                    if (tile.go.transform.position.x < minX)
                        minX = tile.go.transform.position.x;
                    if (tile.go.transform.position.z < minZ)
                        minZ = tile.go.transform.position.z;
                    if (tile.go.transform.position.x > maxX)
                        maxX = tile.go.transform.position.x;
                    if (tile.go.transform.position.z > maxZ)
                        maxZ = tile.go.transform.position.z;
                }
                // The highlight height is taken from the first tile; the centre is the midpoint of
                // the extremes on x and z.
                Vector3 middle = new Vector3((maxX + minX) / 2f, houseFence.FenceTiles.First().go.transform.position.y, (maxZ + minZ) / 2f);
                SelectionHighlight.instance.ShowHighlight(middle, new Vector2(maxX - minX + 1, maxZ - minZ + 1));
                SelectedFence = houseFence;
                // Places the delete button two units from the centre on every axis.
                DeleteButton.transform.position = middle + 2 * Vector3.one;
                DeleteButton.gameObject.SetActive(true);
            }
            else
            {
                // Keeps the selection while the confirmation dialog is up, so confirming still
                // deletes the fence that was selected.
                if(!GUIManager.Instance.GetWindow<UIConfirmAction>().IsOpened)
                    Instance.DeselectFence();
            }
        }

        /// <summary>
        /// Counts the current player's houses whose fence has at least one built tile; entries
        /// still waiting for ReBuild are not counted.
        /// </summary>
        public int GetFenceCount()
        {
            int cnt = 0;
            var EnityDataDataEntities = Player.Current.Entities.GetEntities(EntityCategory.House);
            foreach (var e in EnityDataDataEntities)
            {
                if (FenceExists(e.ID))
                    cnt++;
            }
            return cnt;
        }

        /// <summary>
        /// Price of the first fence entry for the house, or null when there is none; -1 stands for
        /// not found.
        /// </summary>
        public Item GetFencePrice(int houseId)
        {
            int id = -1;
            foreach (var houseFence in fences)
            {
                if (houseFence.HouseId == houseId)
                {
                    id = houseFence.FenceID;
                    break;
                }
            }
            if (id == -1)
                return null;

            EntityData EnityData = EntityDatabase.instance[id];
            return EntityHelper.Price(EnityData);
        }

        /// <summary>
        /// Linear scan over every tile of every fence. On a match houseId is overwritten with the
        /// owner's house ID; otherwise it keeps the value passed in, so callers that reuse the
        /// variable carry the last match forward.
        /// </summary>
        public bool CheckNodeHasFence(GraphNode node, ref ushort houseId)
        {
            foreach (var fence in fences)
            {
                foreach (var tile in fence.FenceTiles)
                {
                    if (tile.Node == node)
                    {
                        houseId = fence.HouseId;
                        return true;
                    }
                }
                
            }
            return false;
        }

        /// <summary>
        /// True when the map object's box covers some but not all counted nodes, meaning it would
        /// straddle a fence line. With 6 covered nodes, 0 or 6 counted gives false and 3 gives
        /// true.
        /// </summary>
        public bool CheckCrossFence(MapObject mo)
        {
            int count = 0;
            ushort houseID = 0;
            var gg = AstarPath.active.astarData.gridGraph;
            var nodes = gg.GetNodesInArea(mo.BoundingBox);
            foreach (var node in nodes)
            {
                var safetyMO = node.GetMapObjectBySafetyNode(EntityCategory.House);
                // A node counts if it holds a fence tile or is a safety node of the house whose
                // fence was matched last; houseID starts at 0 and keeps the last match across
                // iterations.
                if (CheckNodeHasFence(node, ref houseID) || (safetyMO != null && safetyMO.data.Entity.ID == houseID))
                    count++;
            }
            return !(count == 0 || count == nodes.Count);
        }

        /// <summary>
        /// Leaves the selection highlight visible; DeleteFence is what hides it.
        /// </summary>
        public void DeselectFence()
        {
            SelectedFence = null;
            DeleteButton.gameObject.SetActive(false);
        }


        /// <summary>
        /// Moves a house's fence with the house while it is dragged. The first call after ReBuild,
        /// when the previous position is zero, lifts every tile 0.64 up instead; later calls add
        /// the change in the house's view position, so moving from (3,0,3) to (4,0,3) shifts each
        /// tile by one in x.
        /// </summary>
        public void DragFence(ushort houseId)
        {
            var fence = GetFenceByHouseID(houseId);
            if (fence == null)
                return;

            EntityBase ent = Player.Current.Entities.GetEntityByID(houseId);
            prevPosition = currentPosition;
            currentPosition = ent.ViewObjectPosition;

            foreach (var tile in fence.FenceTiles)
            {
                if (prevPosition == Vector3.zero)
                    tile.go.transform.position += new Vector3(0, 0.64f, 0);
                else
                    tile.go.transform.position += currentPosition - prevPosition;
            }
        }

        /// <summary>
        /// Target of OnAllCollidersActivated; rebuilds every fence.
        /// </summary>
        private void InitReBuild()
        {
            ReBuild();
        }

        /// <summary>
        /// Destroys and recreates tiles for every fence, or only for houseId. Entries whose
        /// FenceTiles is null are skipped. If every BuildFence call returns true the collider event
        /// subscription is dropped; otherwise it stays and the next event tries again.
        /// </summary>
        public void ReBuild(int houseId = -1)
        {
            bool allBuilded = true;
            for (int i = 0; i < fences.Count; ++i)
            {
                if (houseId == -1 || fences[i].HouseId == houseId)
                {
                    if (fences[i].FenceTiles != null)
                    {
                        foreach (var tile in fences[i].FenceTiles)
                            Destroy(tile.go);
                        fences[i].FenceTiles.Clear();
                        var fence = fences[i];
                        // A NullReferenceException from BuildFence is swallowed: that fence keeps
                        // whatever tiles were added before the throw, allBuilded stays as it was,
                        // and the loop goes on.
                        try
                        {
                            allBuilded &= BuildFence(ref fence);
                        }
                        catch (System.NullReferenceException)
                        {
                        }
                        // Stores the reference passed by ref back into the list slot.
                        fences[i] = fence;
                        // Resets the drag origin so the next DragFence lifts tiles instead of
                        // offsetting them.
                        currentPosition = Vector3.zero;
                    }
                }
            }
            if(allBuilded)
                MapObject.OnAllCollidersActivated -= InitReBuild;
        }

        /// <summary>
        /// Replaces an existing built fence for the house, then builds the new one and appends it
        /// even if BuildFence returns false.
        /// </summary>
        public void AddFence(EntityData fenceEntity, ushort houseId)
        {
            var fence = new HouseFence()
            {
                FenceID = fenceEntity.id,
                HouseId = houseId,
            };

            // FenceExists only sees entries with tiles, so an older entry without tiles is not
            // removed here.
            if (FenceExists(fence.HouseId))
                DeleteFence(houseId);
            BuildFence(ref fence);
            fences.Add(fence);
        }

        private HouseFence GetFenceByHouseID(ushort houseID)
        {
            foreach (var fence in fences)
                if (fence.HouseId == houseID) return fence;
            return null;
        }

        /// <summary>
        /// Deletes by routing through SelectedFence; afterwards SelectedFence still refers to the
        /// removed entry, or is null if the house had none.
        /// </summary>
        public void DeleteFence(ushort houseID)
        {
            var fence = GetFenceByHouseID(houseID);
            SelectedFence = fence;
            DeleteFence();
        }

        /// <summary>
        /// Hides the highlight even when nothing is selected, then destroys the selected fence's
        /// tile objects and drops its entry.
        /// </summary>
        private void DeleteFence()
        {
            SelectionHighlight.instance.Hide();
            if (SelectedFence != null)
            {
                foreach (var tile in SelectedFence.FenceTiles)
                    Destroy(tile.go);
                fences.Remove(SelectedFence);
            }
        }

        /// <summary>
        /// True only for an entry with at least one tile; fenceId -1 accepts any fence type.
        /// </summary>
        public bool FenceExists(ushort houseID, int fenceId = -1)
        {
            foreach (var fence in fences)
            {
                if (fence.HouseId == houseID)
                {
                    if (fenceId == -1 || fence.FenceID == fenceId)
                    {
                        if (fence.FenceTiles.Count > 0)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one fence's tiles and returns false, before creating any tile, when the grid, the
        /// house entity, its map object, its settings or the fence's entity data is missing. The
        /// steps: take a ring of nodes around the house, give each ring node one tile per side it
        /// lies on, then over three rounds flag sides that hit blocked nodes, trim corner tiles of
        /// neighbouring sides and move flagged sides by one node, and finally spawn a prefab per
        /// tile with doors on entrance tiles.
        /// </summary>
        bool BuildFence(ref HouseFence houseFence)
        {
            if(houseFence == null)
                return false;
            var gg = AstarPath.active.astarData.gridGraph;
            if (gg == null)
                return false;
            var ent = Player.Active.Entities.GetEntityByID(houseFence.HouseId);

            if (ent == null)
                return false;
            var mapObjectData = ent.GetData<ComponentMapObjectData>();

            if (mapObjectData == null)
                return false;
            MapObject house = mapObjectData.mapObject;
            if(house == null)
                return false;
            // Footprint in grid cells, rounded: a MapSize x of 2.9 counts as 3.
            int width = (int)System.Math.Round(house.MapSize.x);
            int height = (int)System.Math.Round(house.MapSize.z);


            var mapObjectSettings = ent.GetSettings<ComponentMapObjectSettings>();
            if(mapObjectSettings == null)
                return false;
            var entrance = mapObjectSettings.EntrancePosition;
            
            // Node nearest the house's entrance point; a tile on this node becomes a door.
            GraphNode entranceNode = gg.GetNearest(house.transform.position + entrance).node;
            var fenceTiles = new List<FenceTile>();
            // Clears flags left over from an earlier build.
            for (int i = directionsShift.Length - 1; i >= 0; --i)
                directionsShift[i] = false;
            var fenceNodes = new List<GraphNode>();
            // Ring = nodes inside a box 4 cells larger than the footprint but outside the box 2
            // cells larger. For a 3 by 3 footprint centred on a node the boxes are 7 by 7 and 5 by
            // 5, so on a unit grid the ring is the 24-node perimeter of the 7 by 7 box, leaving
            // one free node between house and fence.
            foreach (var node in gg.GetNodesInArea(new Bounds(house.transform.position, new Vector3(width + 4, 1, height + 4))))
            {
                if (!gg.GetNodesInArea(new Bounds(house.transform.position, new Vector3(width + 2, 1, height + 2))).Contains(node))
                {
                    fenceNodes.Add(node);
                }
            }
            // A node with a ring neighbour above or below lies on a vertical side and gets RIGHT
            // when its x is below the house centre's x, LEFT when above; a node with a ring
            // neighbour left or right gets UP when its z is below the centre's z, DOWN when above.
            // Corner nodes pass both tests and carry two tiles, one per side.
            foreach (var node in fenceNodes)
            {
                if (fenceNodes.Contains(node.GetNeighboor(Direction.DOWN)) || fenceNodes.Contains(node.GetNeighboor(Direction.UP)))
                {
                    if (((Vector3)node.position).x < house.transform.position.x)
                    {
                        var tile = new FenceTile
                        {
                            Node = node,
                            Direction = Direction.RIGHT
                        };
                        fenceTiles.Add(tile);
                    }
                }
                if (fenceNodes.Contains(node.GetNeighboor(Direction.DOWN)) || fenceNodes.Contains(node.GetNeighboor(Direction.UP)))
                {
                    if (((Vector3)node.position).x > house.transform.position.x)
                    {
                        var tile = new FenceTile
                        {
                            Node = node,
                            Direction = Direction.LEFT
                        };
                        fenceTiles.Add(tile);
                    }
                }
                if (fenceNodes.Contains(node.GetNeighboor(Direction.LEFT)) || fenceNodes.Contains(node.GetNeighboor(Direction.RIGHT)))
                {
                    if (((Vector3)node.position).z < house.transform.position.z)
                    {
                        var tile = new FenceTile
                        {
                            Node = node,
                            Direction = Direction.UP
                        };
                        fenceTiles.Add(tile);
                    }
                }
                if (fenceNodes.Contains(node.GetNeighboor(Direction.LEFT)) || fenceNodes.Contains(node.GetNeighboor(Direction.RIGHT)))
                {
                    if (((Vector3)node.position).z > house.transform.position.z)
                    {
                        var tile = new FenceTile
                        {
                            Node = node,
                            Direction = Direction.DOWN
                        };
                        fenceTiles.Add(tile);
                    }
                }
            }

            
            // First round: a non-corner tile on an unusable node or on any house's safety node
            // flags its whole side.
            foreach (var tile in fenceTiles)
            {
                if (!FenceAvailible(tile.Node, ent.ID) || tile.Node.GetMapObjectBySafetyNode(EntityCategory.House) != null)
                {
                    if (!IsCornerNode(tile.Node, fenceNodes))
                    {
                        directionsShift[(byte)tile.Direction] = true;
                    }
                }
            }

            // Trims end tiles of the perpendicular sides before the flagged sides move.
            RemoveCornerNodes(fenceTiles, directionsShift, fenceNodes);

            // Moves every tile of a flagged side one node toward the opposite of its label; an UP
            // tile goes to its DOWN neighbour.
            for (int i = 0; i < fenceTiles.Count; ++i)
            {
                if (directionsShift[(byte)fenceTiles[i].Direction])
                {
                    switch (fenceTiles[i].Direction)
                    {
                        case Direction.UP:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
                            break;
                        case Direction.LEFT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
                            break;
                        case Direction.DOWN:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
                            break;
                        case Direction.RIGHT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
                            break;
                    }
                }
            }
            // The next checks must see moved positions, so the node list is rebuilt from the
            // tiles.
            fenceNodes.Clear();
            foreach (var tile in fenceTiles)
            {
                fenceNodes.Add(tile.Node);
            }


            for (int i = directionsShift.Length - 1; i >= 0; --i)
                directionsShift[i] = false;

            // Second round: the same test on the moved tiles, except this house's own safety nodes
            // no longer count as blocked.
            for (int i = 0; i < fenceTiles.Count; ++i)
            {
                if (!FenceAvailible(fenceTiles[i].Node, ent.ID) || 
                    (fenceTiles[i].Node.GetMapObjectBySafetyNode(EntityCategory.House) != null && 
                    fenceTiles[i].Node.GetMapObjectBySafetyNode(EntityCategory.House) != house))
                {
                    if (!IsCornerNode(fenceTiles[i].Node, fenceNodes))
                    {
                        directionsShift[(byte)fenceTiles[i].Direction] = true;
                    }
                }
            }

            // Blocked corner tiles: a corner node holds one tile from each of two sides. The
            // corner tile's side is flagged when the other tile on that node belongs to an
            // unflagged side, so a blocked corner moves one of its two sides unless one is already
            // flagged, and which one depends on tile order.
            for (int i = 0; i < fenceTiles.Count; ++i)
            {
                if (!FenceAvailible(fenceTiles[i].Node, ent.ID) ||
                    (fenceTiles[i].Node.GetMapObjectBySafetyNode(EntityCategory.House) != null && 
                    fenceTiles[i].Node.GetMapObjectBySafetyNode(EntityCategory.House) != house))
                {
                    if (IsCornerNode(fenceTiles[i].Node, fenceNodes))
                    {
                        foreach (var tile in fenceTiles)
                        {
                            if (tile.Node.NodeIndex == fenceTiles[i].Node.NodeIndex && tile != fenceTiles[i])
                            {
                                if (!directionsShift[(byte) tile.Direction])
                                    directionsShift[(byte) fenceTiles[i].Direction] = true;
                            }
                        }
                    }                        
                }
            }

            RemoveCornerNodes(fenceTiles, directionsShift, fenceNodes);

            for (int i = 0; i < fenceTiles.Count; ++i)
            {
                if (directionsShift[(byte)fenceTiles[i].Direction])
                {
                    switch (fenceTiles[i].Direction)
                    {
                        case Direction.UP:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
                            break;
                        case Direction.LEFT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
                            break;
                        case Direction.DOWN:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
                            break;
                        case Direction.RIGHT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
                            break;
                    }
                }
            }
            {
                // Third round: a tile standing on a decoration flags its side when that decoration
                // also covers a node that is neither under a fence tile nor one of this house's
                // safety nodes.
                fenceNodes.Clear();
                foreach (var tile in fenceTiles)
                {
                    fenceNodes.Add(tile.Node);
                }

                for (int i = directionsShift.Length - 1; i >= 0; --i)
                    directionsShift[i] = false;
                foreach (var tile in fenceTiles)
                {
                    // A tile whose node is null after the moves is skipped here.
                    if (tile.Node == null)
                        continue;
                    else
                    {
                        if (tile.Node.mapObject != null && tile.Node.mapObject.data.Entity.EntityData.Category == EntityCategory.Decoration)
                        {
                            if (tile.Node.mapObject)
                            {
                                foreach (var decorNode in tile.Node.mapObject.Nodes)
                                {
                                    if (fenceTiles.Find(x => x.Node.NodeIndex == decorNode.NodeIndex) == null && !house.SafetyNodes.Contains(decorNode))
                                    {
                                        directionsShift[(byte)tile.Direction] = true;                                        
                                    }
                                }
                            }
                            
                        }
                    }
                }
                // Flags raised in this round are not applied now; they are still set when the
                // placement loop below reads directionsShift.
                RemoveCornerNodes(fenceTiles, directionsShift, fenceNodes);
            }

            var fenceData = EntityDatabase.instance[houseFence.FenceID];

            if (fenceData == null)
                return false;


            // Each tile gets a back-reference to its fence, a one-node move if its side carries a
            // third-round flag, a position half a cell toward its side's edge of the node, and a
            // rotation: 180 degrees about y for UP and DOWN, 90 for LEFT and RIGHT.
            for (int i = 0; i < fenceTiles.Count; ++i)
            {

                var tile = fenceTiles[i];
                tile.Fence = houseFence;

                Vector3 pos = new Vector3();
                Vector3 rot = new Vector3();
                // Scale stays zero, so adding it leaves the prefab's scale unchanged.
                Vector3 scale = new Vector3();

                switch (tile.Direction)
                {
                    case Direction.UP:
                        // This move steps through the graph's flat node array with its neighbour
                        // index offsets rather than GetNeighboor.
                        if(directionsShift[(byte)tile.Direction])
                            tile.Node = gg.nodes[((GridNode)tile.Node).NodeInGridIndex + gg.neighbourOffsets[2]];
                        pos = (Vector3)tile.Node.position + new Vector3(0, 0, -0.5f);
                        rot = new Vector3(0, 180, 0);
                        break;
                    case Direction.LEFT:
                        if (directionsShift[(byte)tile.Direction])
                            tile.Node = gg.nodes[((GridNode)tile.Node).NodeInGridIndex + gg.neighbourOffsets[3]];
                        pos = (Vector3)tile.Node.position + new Vector3(0.5f, 0, 0);
                        rot = new Vector3(0, 90, 0);
                        break;
                    case Direction.DOWN:
                        if (directionsShift[(byte)tile.Direction])
                            tile.Node = gg.nodes[((GridNode)tile.Node).NodeInGridIndex + gg.neighbourOffsets[0]];
                        pos = (Vector3)tile.Node.position + new Vector3(0, 0, 0.5f);
                        rot = new Vector3(0, 180, 0);
                        break;
                    case Direction.RIGHT:
                        if (directionsShift[(byte)tile.Direction])
                            tile.Node = gg.nodes[((GridNode)tile.Node).NodeInGridIndex + gg.neighbourOffsets[1]];
                        pos = (Vector3)tile.Node.position + new Vector3(-0.5f, 0, 0);
                        rot = new Vector3(0, 90, 0);
                        break;
                }

                var obj = Instantiate(fenceData.prefab);
                // Adds the offset to the prefab's own position instead of replacing it, then
                // parents the object under this builder.
                obj.transform.position += pos;
                obj.transform.localScale += scale;
                obj.transform.Rotate(rot);
                obj.transform.SetParent(transform);
                // The prefab must carry a FenceView; tile and view reference each other so a click
                // on the view can find its fence.
                var fogPreview = obj.GetComponent<FenceView>();
                fogPreview.Tile = tile;
                tile.View = fogPreview;
                tile.go = fogPreview.gameObject;

                houseFence.FenceTiles.Add(tile);

                // A tile on the entrance node, or one passing IsEntrace, becomes a door: if
                // SetDoor returns false its sprite is hidden, otherwise its Animator is enabled,
                // which OpenGate later requires.
                if (tile.Node.NodeIndex == entranceNode.NodeIndex || IsEntrace(tile))
                {


                    if (!fogPreview.SetDoor())
                    {
                        var render = obj.GetComponent<SpriteRenderer>();
                        render.enabled = false;
                    }
                    else
                        obj.GetComponent<Animator>().enabled = true;

                }
                else
                {
                    // Every tile that is not a door gets the plain fence look.
                    fogPreview.SetFence();
                }

            }

            // Set runs only after every tile has been created and added to the fence.
            foreach (var tile in fenceTiles)
                tile.View.Set();

            return true;

        }

        /// <summary>
        /// For each flagged side, removes tiles of the two perpendicular sides that lack a
        /// fence-node neighbour in one direction: flags 0 and 1 test LEFT and RIGHT tiles for a
        /// missing UP or DOWN neighbour, flags 2 and 3 test UP and DOWN tiles for a missing LEFT or
        /// RIGHT neighbour. Removal waits until all tests are done, so each test sees the same
        /// list; a tile collected twice is removed once.
        /// </summary>
        private void RemoveCornerNodes(List<FenceTile> fenceTiles, bool[] shiftingDirections, List<GraphNode> fenceNodes)
        {
            var removedTiles = new List<FenceTile>();
            if (shiftingDirections[0])
            {
                for (int i = 0; i < fenceTiles.Count; ++i)
                {
                    if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
                    {
                        if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.UP)))
                            removedTiles.Add(fenceTiles[i]);
                    }
                }
            }
            if (shiftingDirections[2])
            {
                for (int i = 0; i < fenceTiles.Count; ++i)
                {
                    if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
                    {
                        if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.LEFT)))
                            removedTiles.Add(fenceTiles[i]);
                    }
                }
            }
            if (shiftingDirections[1])
            {
                for (int i = 0; i < fenceTiles.Count; ++i)
                {
                    if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
                    {
                        if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.DOWN)))
                            removedTiles.Add(fenceTiles[i]);
                    }
                }
            }
            if (shiftingDirections[3])
            {
                for (int i = 0; i < fenceTiles.Count; ++i)
                {
                    if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
                    {
                        if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.RIGHT)))
                            removedTiles.Add(fenceTiles[i]);

                    }
                }
            }
            foreach (var t in removedTiles)
            {
                fenceTiles.Remove(t);
            }

        }

        /// <summary>
        /// False for null. Otherwise a node is a corner unless it has zone neighbours on both sides
        /// along one axis: a mid-side node with zone nodes above and below is not a corner, while a
        /// run's end or a true corner is.
        /// </summary>
        private bool IsCornerNode(GraphNode node, List<GraphNode> zone)
        {
            if (node == null)
                return false;
            if ((zone.Contains(node.GetNeighboor(Direction.UP)) && zone.Contains(node.GetNeighboor(Direction.DOWN))) ||
                (zone.Contains(node.GetNeighboor(Direction.LEFT)) && zone.Contains(node.GetNeighboor(Direction.RIGHT))))
                return false;
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A node can take a fence only if it is not null, has tag 0 or 3, lies in an unlocked
        /// area, holds no map object other than this house or a decoration, and carries no existing
        /// fence tile unless its map object is that fence's house.
        /// </summary>
        private bool FenceAvailible(GraphNode node, ushort houseId)
        {
            if (node == null)
                return false;
            // Because houseId is passed by ref to CheckNodeHasFence, a match replaces it with the
            // fence owner's ID before the comparison after it reads the value.
            if (node.Tag != 0 && node.Tag != 3 ||
                node.area == -1 ||
                !AreaManager.GetUnlocked(node.area) || 
                (node.mapObject && (node.mapObject.data.Entity.ID != houseId && node.mapObject.data.Entity.EntityData.Category != EntityCategory.Decoration) || (CheckNodeHasFence(node, ref houseId) && (!node.mapObject || node.mapObject.data.Entity.ID != houseId))))
                return false;
            else 
                return true;
        }


        /// <summary>
        /// A tile is an entrance when its node has tag 3 and the neighbour in the tile's own
        /// direction has tag 2 or 3; all four directions apply the same rule.
        /// </summary>
        bool IsEntrace(FenceTile fence)
        {
            switch (fence.Direction)
            {
                case Direction.DOWN:
                    var node = fence.Node.GetNeighboor(Direction.DOWN);
                    if (fence.Node.Tag == 3)
                    {
                        if (node.Tag == 3 || node.Tag == 2)
                            return true;
                    }
                    break;
                case Direction.RIGHT:
                    node = fence.Node.GetNeighboor(Direction.RIGHT);
                    if (fence.Node.Tag == 3)
                    {
                        if (node.Tag == 3 || node.Tag == 2)
                            return true;
                    }
                    break;
                case Direction.UP:
                    node = fence.Node.GetNeighboor(Direction.UP);
                    if (fence.Node.Tag == 3)
                    {
                        if (node.Tag == 3 || node.Tag == 2)
                            return true;
                    }
                    break;
                case Direction.LEFT:
                    node = fence.Node.GetNeighboor(Direction.LEFT);
                    if (fence.Node.Tag == 3)
                    {
                        if (node.Tag == 3 || node.Tag == 2)
                            return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Waits one second, then maps the two recorded points to grid nodes. If either node is an
        /// entrance tile whose direction points at the other node, that gate opens, so a step in
        /// either direction triggers it. Clearing WaitForGateCheck at the end lets the agent
        /// schedule its next check.
        /// </summary>
        IEnumerator CheckGate(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
        {
            
            yield return new WaitForSeconds(1.0f);

            var gg = AstarPath.active.astarData.gridGraph;

            // Takes the first node inside a one-unit box around each point.
            var curNode = gg.GetNodesInArea(new Bounds(curPoint, Vector3.one)).First();
            var nextNode = gg.GetNodesInArea(new Bounds(nextPoint, Vector3.one)).First();

            var cross = false;
            ushort houseId = 0;

            // Only the first tile on the node that passes IsEntrace is tested; the loop stops
            // there.
            if (CheckNodeHasFence(curNode, ref houseId))
            {
                var fence = GetFenceByHouseID(houseId);
                foreach (var tile in fence.FenceTiles)
                {
                    if (tile.Node == curNode && IsEntrace(tile))
                    {
                        switch (tile.Direction)
                        {
                            case Direction.DOWN:
                                cross = curNode.GetNeighboor(Direction.DOWN) == nextNode;
                                break;
                            case Direction.UP:
                                cross = curNode.GetNeighboor(Direction.UP) == nextNode;
                                break;
                            case Direction.LEFT:
                                cross = curNode.GetNeighboor(Direction.LEFT) == nextNode;
                                break;
                            case Direction.RIGHT:
                                cross = curNode.GetNeighboor(Direction.RIGHT) == nextNode;
                                break;
                        }
                        break;
                    }
                }
            }
            if (cross)
            {
                StartCoroutine(OpenGate(houseId, curNode));
            }

            // houseId still holds the earlier match; CheckNodeHasFence overwrites it on a new hit.
            cross = false;
            if (CheckNodeHasFence(nextNode, ref houseId))
            {
                var fence = GetFenceByHouseID(houseId);
                foreach (var tile in fence.FenceTiles)
                {
                    if (tile.Node == nextNode && IsEntrace(tile))
                    {
                        switch (tile.Direction)
                        {
                            case Direction.DOWN:
                                cross = nextNode.GetNeighboor(Direction.DOWN) == curNode;
                                break;
                            case Direction.UP:
                                cross = nextNode.GetNeighboor(Direction.UP) == curNode;
                                break;
                            case Direction.LEFT:
                                cross = nextNode.GetNeighboor(Direction.LEFT) == curNode;
                                break;
                            case Direction.RIGHT:
                                cross = nextNode.GetNeighboor(Direction.RIGHT) == curNode;
                                break;
                        }
                        break;
                    }
                }
            }

            if (cross)
            {
                StartCoroutine(OpenGate(houseId, nextNode));
            }

            target.WaitForGateCheck = false;
        }

        /// <summary>
        /// Allows one pending gate check per agent; steps reported while a check is pending are
        /// ignored. Setting the flag after StartCoroutine still takes effect first, since the
        /// coroutine yields on its wait before reaching the line that clears it.
        /// </summary>
        public void OnMobMove(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
        {
            if (!target.WaitForGateCheck)
            {
                StartCoroutine(CheckGate(target, curPoint, nextPoint));
                target.WaitForGateCheck = true;
            }
        }

        /// <summary>
        /// Plays openGate on the tile at the gate node, waits two seconds and plays closedGate, but
        /// only for a view with an enabled Animator, which BuildFence enables only on door tiles.
        /// The second null test uses Unity's destroyed-object check, so a view destroyed during the
        /// wait is not touched.
        /// </summary>
        IEnumerator OpenGate(ushort houseID, GraphNode gateNode)
        {
            var houseFence = GetFenceByHouseID(houseID);

            FenceView gateTile = null;
            foreach (var tile in houseFence.FenceTiles)
            {
                if (tile.Node.NodeIndex == gateNode.NodeIndex)
                {
                    gateTile = tile.View;
                    break;
                }
            }
            if (gateTile != null && gateTile.GetComponent<Animator>())
            {
                if (gateTile.GetComponent<Animator>().enabled)
                {
                    gateTile.GetComponent<Animator>().CrossFade("openGate", 0);
                    yield return new WaitForSeconds(2);
                    if (gateTile != null)
                        gateTile.GetComponent<Animator>().CrossFade("closedGate", 0);
                }
            }
        }

        /// <summary>
        /// Follows the back-reference set in BuildFence; null for a missing view or a view without
        /// a tile.
        /// </summary>
        public HouseFence GetHouseFenceByTile(FenceView go)
        {
            if (go != null && go.Tile != null)
                return go.Tile.Fence;
            return null;
        }


        /// <summary>
        /// Saves only fence type and house ID per entry, as an array under "fence"; tiles are
        /// rebuilt by ReBuild after loading.
        /// </summary>
        public JsonObject Serialize(Player player)
        {
            int count = fences.Count;


            JsonArray array = new JsonArray(count);

            int i = 0;
            foreach (HouseFence fence in fences)
            {
                int eId = fence.FenceID;

                JsonObject data = new JsonObject();
                data.Add("eId", eId);
                data.Add("houseID", fence.HouseId);
                array.Add(data);
                i++;
            }

            JsonObject json = new JsonObject();
            json.Add("fence", array);

            return json;
        }

        /// <summary>
        /// Destroys every tile object before emptying the list so no fence objects are left in the
        /// scene.
        /// </summary>
        void Clear()
        {
            foreach (HouseFence fence in fences)
            {
                foreach (var tile in fence.FenceTiles)
                    Destroy(tile.go);
            }

            fences.Clear();
        }

        /// <summary>
        /// Replaces the fence list with saved entries without building them; their tiles appear
        /// when OnAllCollidersActivated triggers ReBuild.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
            Clear();
            DeleteButton.gameObject.SetActive(false);
            JsonArray array = JSONHelper.Get<JsonArray>(_data, "fence");

            if (array != null)
            {
                foreach (JsonObject data in array)
                {
                    ushort houseId = JSONHelper.Get<ushort>(data, "houseID");
                    int eId = JSONHelper.Get<int>(data, "eId");

                    HouseFence fence = new HouseFence
                    {
                        FenceID = eId,
                        HouseId = houseId
                    };

                    fences.Add(fence);
                }
            }
            else
            {
                // With no saved array the InitFences objects themselves are added, so rebuilding
                // also fills their FenceTiles.
                fences.AddRange(InitFences);
            }

            // Unsubscribing first leaves one handler per event however often a save is loaded.
            UnSuscribe();
            Suscribe();
        }
    }
}
