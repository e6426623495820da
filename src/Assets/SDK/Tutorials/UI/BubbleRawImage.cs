/*
 * A bubble whose Init puts a given texture onto its RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleRawImage : Bubble
{
    public RawImage Img;

    public void Init(Texture2D _image)
    {
        Img.texture = _image;
    }
}
