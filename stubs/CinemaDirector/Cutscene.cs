// Stand-in for Cinema Director: a Cutscene runs for its duration in game time, then raises CutsceneFinished.
using System;
using UnityEngine;

namespace CinemaDirector
{
    public class CutsceneEventArgs : EventArgs { }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public class Cutscene : MonoBehaviour
    {
        public float Duration = 30f;
        public float RunningTime;
        public event CutsceneHandler CutsceneFinished;
        bool playing;

        public void Play() { playing = true; }

        public void Stop()
        {
            playing = false;
            RunningTime = 0f;
        }

        void Update()
        {
            if (!playing) return;
            RunningTime += Time.deltaTime;
            if (RunningTime < Duration) return;
            Stop();
            if (CutsceneFinished != null) CutsceneFinished(this, new CutsceneEventArgs());
        }
    }
}
