/*
 * Sets the house sprite from the entity data, or, for a builder entity, from the icon of the
 * entity it builds; image and flip calls do nothing without a target renderer.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class HouseView : MonoBehaviour, IEntityView {
    
    #region Image
    
    [SerializeField] SpriteRenderer TargetImage;

    public void SetImage(Sprite _sprite) {
        if (TargetImage != null) {
            TargetImage.sprite = _sprite;
        }
    }

    public void SetFlip(bool _isFlipped) {
        if (TargetImage != null) {
            TargetImage.transform.localScale = _isFlipped ? new Vector3(-1, 1, 1) : Vector3.one;
        }
    }

    #endregion

    public void Init(EntityBase _base, EntityData _data) {
        if (_base is EntityBuilder) {
            SetImage(((EntityBuilder) _base).Entity.icon);
        }
        else {
            SetImage(_data.icon);
        }
    }
}
