// Stand-in for UnityEngine (Unity engine API): Canvas, CanvasGroup and CanvasRenderer; they hold their settings and draw nothing.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public sealed class CanvasRenderer : Component
    {
        Material[] materials = new Material[0];
        public Mesh mesh;
        public int materialCount { get { return materials.Length; } set { System.Array.Resize(ref materials, value); } }
        public void SetMesh(Mesh mesh) { this.mesh = mesh; }
        public void SetMaterial(Material material, int index) { materials[index] = material; }
    }
}
