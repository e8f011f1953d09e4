// Stand-in for UnityEngine's Mesh and MeshFilter: a mesh is only its local bounds (what a MeshRenderer's bounds are made from).
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
