using System.Runtime.InteropServices;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;

public class WebGLGateway : MonoBehaviour
{
    private void Awake() {
        DontDestroyOnLoad(this);
        SendMsg("started", "MimeniaEvt");
        lastRun = Clocks.time - 60f;
    }

    public static void SendMsg(string pMessage, string pReciever = "MimeniaEvt")
    {
#if UNITY_WEBGL && !UNITY_EDITOR
        UnitySendMsg(pMessage, pReciever);
#endif
    }

#if UNITY_WEBGL && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void UnitySendMsg(string pMessage, string pReciever);
#endif

    private double lastRun;

    private void ExtMessage(string pMsg)
    {
        Debug.Log("message recieved " + pMsg);
        if (Screen.fullScreen)
        {
            Time.timeScale = 1;
        }
        else
        if (pMsg == "pause")
        {
            if (!GUIManager.Instance.GetWindow<QuitWindow>().IsOpened && !UIBank.instance.gameObject.activeSelf && Player.Active.IsCurrent())
            {
                Player.Current.Save();
                if (Clocks.time - lastRun > 180)
                {
                    lastRun = Clocks.time;
                    QuitWindow.Show(false);
                }
            }
        } else if (pMsg == "unpause")
        {
            Time.timeScale = 1;
        }

    }
}
