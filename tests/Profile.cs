/*
 * Plays a Facebook login from the settings window while a server profile and a Graph reply are
 * preset, then checks what the save dialog's choices do to local saving. Press clicks through
 * dialog buttons until the wanted label appears. Start lets the boot settle and dismisses
 * tutorials. LogIn sets the access token, presses the settings button and previews the cloud save.
 * The finally block clears every static that the login touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class Profile
    {
        static void Press(string button)
        {
            var dialog = GUIManager.Instance.GetWindow<UIDialog>();
            // While the wanted label is missing, the first dialog button is clicked up to three
            // times, with two frames after each click, to advance through the dialog.
            for (int i = 0; i < 3 && !dialog.Buttons.GetComponentsInChildren<UIDialogButton>().Any(b => b.Text.text == button); i++)
            {
                Pointer.Click(dialog.Buttons.GetComponentInChildren<UIDialogButton>().Button.gameObject);
                EngineLoop.RunFrames(2);
            }
            // First throws if the label still has not appeared after three advances.
            Pointer.Click(dialog.Buttons.GetComponentsInChildren<UIDialogButton>().First(b => b.Text.text == button).Button.gameObject);
        }

        static void Start()
        {
            EngineLoop.Run(5f);
            Launch.BreakTutorials();
            // A tutorial dialog that is still open is advanced once, so the main interface can be
            // clicked.
            if (UITutorialInterface.IsOpen()) Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        /// <summary>The Facebook button of the settings: logs in, or out when logged in.</summary>
        static void FacebookButton()
        {
            Launch.Click(UIMainInterface.MainInterface, "settingsButton");
            Launch.Click(GUIManager.Instance.GetWindow<UISettingsInterface>(), "facebookButton");
        }

        /// <summary>The player logs in to Facebook from the settings and previews the newer cloud save offered.</summary>
        static void LogIn()
        {
            // The token must be current before the button is pressed, so the login finds it.
            AccessToken.CurrentAccessToken = new AccessToken("42", "token");
            FacebookButton();
            EngineLoop.Run(1f);
            Press("Preview");
            EngineLoop.Run(2f);
            Assert.True(Player.Current.Loaded);
        }

        [Fact]
        public void J3_CloudSaveOnLogin()
        {
            Launch.Boot();
            Start();
            // The player must reach Player.FBLevel before the cloud save flow is exercised.
            Launch.ReachLevel(Player.FBLevel);
            Player.Current.Save(true);
            var cloud = Player.Current.ToByte("42");
            // The profile's SaveTime is sixty seconds in the future, which makes the cloud copy
            // newer than the local save just written.
            Mimenia.Server.ProfileServer.Profiles["42"] = new Mimenia.Server.ProfileServer.Profile { File = cloud, SaveTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60, Level = "5" };
            FB.Graph["/me"] = "{\"id\":\"42\",\"name\":\"Ann\"}";
            try
            {
                LogIn();
                // With the local key removed, the assertion shows that Save writes nothing while a
                // cloud save is being previewed.
                PlayerPrefs.DeleteKey("data_0");
                Player.Current.Save();
                Assert.False(PlayerPrefs.HasKey("data_0"));
                EngineLoop.Run(6f);
                // After Replace, Save writes data_0 again.
                Press("Replace");
                EngineLoop.RunFrames(2);
                Player.Current.Save();
                Assert.True(PlayerPrefs.HasKey("data_0"));
                EngineLoop.Run(1f);
                // Pressing the same button while logged in logs out; the second LogIn checks that
                // the preview is offered again.
                FacebookButton();
                Assert.False(SocialManager.facebookLoggedIn);
                LogIn();
            }
            finally
            {
                // Resets the shared statics even if an assertion failed, so later tests start
                // logged out with no profiles.
                AccessToken.CurrentAccessToken = null;
                SocialManager.player = null;
                FB.Graph.Clear();
                Mimenia.Server.ProfileServer.Profiles.Clear();
            }
        }
    }
}
