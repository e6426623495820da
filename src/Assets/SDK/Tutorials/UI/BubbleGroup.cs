/*
 * Holds a bubble array, returns its bubbles of a given type, and after each frame rescales itself
 * from the camera zoom.
 */
using UnityEngine;
using Mimenia.SDK;




public class BubbleGroup : MonoBehaviour
{
    public Bubble[] bubbles;
    private Transform trans;


    public void Hide(float _time = 0)
    {
        Bubbles.Hide(this, _time);
    }
        
    void Awake()
    {
        trans = transform;
    }

    public System.Collections.Generic.List<T> GetBubbles<T>()
        where T : Bubble
    {
        System.Collections.Generic.List<T> _result = new System.Collections.Generic.List<T>();
        // Because the loop runs backwards, the result lists matches in reverse array order.
        for(int i=bubbles.Length - 1; i>=0; --i)
        {
            var _bubble = bubbles[i] as T;
            if(_bubble != null)
                _result.Add(_bubble);
        }

        return _result;
    }

    void LateUpdate()
    {
        UpdateScale(GameCamera.instance.zoom);
    }

    private void UpdateScale(float _zoom)
    {
        // A zoom of 0 or below gives 0.8, and a zoom of 1 gives 2.2.
        _zoom = 0.8f + 1.4f * Mathf.Max(0, _zoom);

        trans.localScale = Vector3.Scale(new Vector3(_zoom, _zoom, _zoom), Extensions.Sign(trans.parent.lossyScale));
    }
}
