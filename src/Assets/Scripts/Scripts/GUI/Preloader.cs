/*
 * Shows or hides this object. On showing, it rescales the RawImage so its texture keeps its aspect
 * ratio while covering the image rect, stretching along whichever axis the texture overflows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class Preloader : MonoBehaviour
    {
        public RawImage image;
        public void Show()
        {
            gameObject.SetActive(true);
            if (image != null && image.texture != null)
            {
                // Texture aspect ratio. Example: a 200x100 texture gives 2, so a 100x100 rect
                // yields width 50 and progress 0.5, and an x scale of 2 shows the image at
                // 200x100.
                float multiplier = (float)image.texture.width / image.texture.height;
                float width = (float)image.rectTransform.rect.size.x / multiplier;
                float progress = width / image.rectTransform.rect.size.y;
                if (progress >= 1) image.transform.localScale = new Vector3(1, progress, 1);
                else image.transform.localScale = new Vector3(1 / progress, 1, 1);
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
