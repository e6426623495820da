/*
 * Shows the clicker's Info.Icon as a camera-facing sprite. On collection it replaces the base
 * squash with a quick 0.08 s grow, then despawns.
 */
using UnityEngine;

public class ClickerObjectIcon : ClickerObject
{
    [SerializeField]
    private SpriteRenderer image;
    protected override void OnInit()
    {
        base.OnInit();
        image.sprite = Info.Icon;
    }
    protected override void Reset()
    {
        base.Reset();
        // A thin box, so the flat sprite is hit only across its face.
        cldr.size = new Vector3(1.0f, 1.0f, 0.1f);
        if (!GetComponentInChildren<Billboard>())
        {
            gameObject.AddComponent<Billboard>();
        }

        image = GetComponentInChildren<SpriteRenderer>();
        if (image == null) image = gameObject.AddComponent<SpriteRenderer>();
    }
    protected override void OnCollected()
    {
        IsClickable = false;
        float side = transform.localScale.x > 0 ? 1.0f : -1.0f;
        TweenScaleMulti.Begin(gameObject, 0.08f, transform.localScale, new Vector3(side, 1.0f, 1.0f), new Vector3(side * 1.2f, 0.9f, 1.2f), new Vector3(side * 1.15f, 1.15f, 1.15f), new Vector3(side * 1.3f, 1.3f, 1.3f));
        this.CallTimeout(this.PlayPuff, 0.08f);
        // Unlike the base, this always despawns to the "clickers" pool, after 0.1 s.
        PoolManager.Pools["clickers"].Despawn(transform, 0.1f);
    }
}
