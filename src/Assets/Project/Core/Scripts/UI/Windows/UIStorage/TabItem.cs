/*
 * A tab button that passes its id to a callback when clicked and toggles a selected marker. The
 * name overload localises the label and then hands the rest to the index overload.
 */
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
    [SerializeField]
    private Text nameText;

    private int id;
    private Action<int> onClick;

    void Awake()
    {
        // The listener reads id and onClick at click time, so a later Init rebinds the tab without
        // adding a second listener.
        button.onClick.AddListener(() => { if (onClick != null) onClick(id); });
    }

    public void Init(Sprite _icon, string _name, bool _selected, int _id, Action<int> _onClick)
    {
        if (nameText != null)
            nameText.text = _name.Localize();
        Init(_icon, 0, _selected, _id, _onClick);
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
