/*
 * Confirmation window that asks whether to move a given entity into the player's storage. Show
 * fetches the window from GUIManager and calls Init, which opens it, sets the localized question
 * and binds OK to that entity. OnOpen binds the No button. OnClose strips the listeners from both
 * buttons, so a window that is opened again does not keep handlers bound to an earlier entity.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Road;
using UnityEngine;
using UnityEngine.UI;

public class UIMoveBuildingsInStorage : WindowBase{
    [SerializeField] protected Button okButton;
    [SerializeField] protected Button noButton;
    [SerializeField] protected Text question;

    const string Tag = "instorage_text";

    public static void Show(EntityBase entity)
    {
        GUIManager.Instance.GetWindow<UIMoveBuildingsInStorage>().Init(entity);
    }
    public virtual void Init (EntityBase entity){
        Open ();
        question.text = Tag.Localize ();
        // The lambda captures this entity. OnClose removes every OK listener, so each Init leaves
        // only the current entity bound.
        okButton.onClick.AddListener (() => OkButtonClick (entity));
    }
    public virtual void OkButtonClick(EntityBase entity) {
        Close (false);
        // The window is closed before the entity moves to storage. OK calls ResetObject with
        // false, while No calls it with true.
        UIMainInterface.MainInterface.StartCoroutine (UIMainInterface.MainInterface.ResetObject(false));
        Player.Current.Entities.AddEntityInStorage(entity, false);
    }
    public override void OnClose ()
    {
        noButton.onClick.RemoveAllListeners ();
        okButton.onClick.RemoveAllListeners ();
        question.gameObject.SetActive (false);
        base.OnClose ();
    }

    public override void OnOpen ()
    {
        question.gameObject.SetActive (true);
        noButton.onClick.AddListener (delegate {
            UIMainInterface.MainInterface.StartCoroutine(UIMainInterface.MainInterface.ResetObject(true));
            Close (false);
        });
        base.OnOpen ();
    }
}
