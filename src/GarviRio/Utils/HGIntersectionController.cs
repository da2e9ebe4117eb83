using UnityEngine;

namespace GarviRioContent.Utils.MaterialControllerComponents
{
    /// <summary>
    /// Keeps the given material on the given renderer, so edits made to that material instance
    /// show on the renderer.
    /// </summary>
    public class HGIntersectionController : MonoBehaviour
    {
        public Material material;
        public Renderer renderer;

        private void Update()
        {
            if (material && renderer && renderer.sharedMaterial != material)
            {
                renderer.sharedMaterial = material;
            }
        }
    }
}
