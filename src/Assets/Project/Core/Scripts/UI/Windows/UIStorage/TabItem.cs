using System;
using UnityEngine;
using UnityEngine.UI;

public class TabItem : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private GameObject selectedImage;

    private int id;
    private Action<int> onClick;

    void Awake()
    {
        button.onClick.AddListener(() => { if (onClick != null) onClick(id); });
    }

    public void Init(Sprite _icon, int _index, bool _selected, int _id, Action<int> _onClick)
    {
        icon.sprite = _icon;
        id = _id;
        onClick = _onClick;
        Reset(_selected);
    }

    public void Reset(bool _selected)
    {
        selectedImage.SetActive(_selected);
    }
}
