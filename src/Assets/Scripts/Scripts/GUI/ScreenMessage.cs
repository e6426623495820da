/*
 * Singleton that stacks short on-screen text messages under its own transform. Each message fades
 * out after timeToFade seconds and is destroyed fadeTime seconds later. A queue holds the live
 * messages in arrival order. The overflow check in ShowMessage and the fade coroutine both take
 * from the queue's head, which works because every message waits the same delays and so expires in
 * arrival order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class ScreenMessage : MonoBehaviour
    {
        public float timeToFade;
        public float fadeTime;

        private Transform messagesContainer;
        [SerializeField]
        private Text messagePrefab;
        private Queue<Text> onScreenMessagesQueue;

        private const int MAX_MESSAGES = 10;

        public static ScreenMessage Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                onScreenMessagesQueue = new Queue<Text>();
                messagesContainer = transform;
            }
        }

        public void ShowMessage(string message)
        {
            Text messageObject = Instantiate(messagePrefab) as Text;
            onScreenMessagesQueue.Enqueue(messageObject);
            messageObject.transform.parent = messagesContainer;
            messageObject.text = message;
            messageObject.transform.localScale = Vector3.one;
            StartCoroutine(DelayMessageFade(messageObject));

            // Past 10 live messages the oldest is dropped at once; its pending fade coroutine then
            // finds it destroyed and skips its own dequeue.
            if (onScreenMessagesQueue.Count > MAX_MESSAGES)
            {
                Text toDestroyText = onScreenMessagesQueue.Dequeue();
                Destroy(toDestroyText.gameObject);
            }
        }

        IEnumerator DelayMessageFade(Text messageObject)
        {
            yield return new WaitForSeconds(timeToFade);
            // Unity's equality treats a destroyed Text as null, so messages already removed by the
            // overflow check are skipped here and below.
            if (messageObject != null)
            {
                messageObject.CrossFadeAlpha(0, fadeTime, true);
            }
            yield return new WaitForSeconds(fadeTime);
            if (messageObject != null)
            {
                onScreenMessagesQueue.Dequeue();
                Destroy(messageObject.gameObject);
            }
        }
    }
}
