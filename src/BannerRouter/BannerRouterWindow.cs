/*
 * Window that shows one randomly chosen banner sprite and opens that banner's link when its button
 * is clicked. Pictures and links are static and load once, started by the first Awake that finds
 * no pictures. A coroutine on GUIManager reads the banner list and downloads each picture in turn.
 * UpdateBanners picks from whatever has loaded so far.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouterWindow : WindowBase
    {
        public Button bannerButton;
        public List<string> banners;
        public string myFile;

        // the banners served in the game's folder of the content server: each file's picture and the promoted app's link
        static readonly Dictionary<string, Sprite> pictures = new Dictionary<string, Sprite>();
        static readonly Dictionary<string, string> links = new Dictionary<string, string>();

        protected override void Awake()
        {
            base.Awake();
            // The link is looked up at click time, using the file chosen by the last
            // UpdateBanners.
            bannerButton.onClick.AddListener(() => NativeTools.OpenURL(links[myFile]));
            if (pictures.Count == 0)
                GUIManager.Instance.StartCoroutine(LoadBanners());
        }

        // the folder's banners.txt holds a line "file link" for each banner
        static IEnumerator LoadBanners()
        {
            string folder = BannerRouterConfig.serverURL + BannerRouterConfig.folderName + "/";
            WWW list = new WWW(folder + "banners.txt");
            yield return list;
            if (!string.IsNullOrEmpty(list.error))
                yield break;
            foreach (string line in list.text.Split('\n'))
            {
                string[] banner = line.Trim().Split(' ');
                // Lines without a space-separated link, such as a trailing blank line, are
                // skipped.
                if (banner.Length < 2)
                    continue;
                WWW picture = new WWW(folder + banner[0]);
                yield return picture;
                // A picture that fails to download is left out, and its link is not stored either.
                Texture2D texture = string.IsNullOrEmpty(picture.error) ? picture.texture : null;
                if (texture == null)
                    continue;
                pictures[banner[0]] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                links[banner[0]] = banner[1];
            }
        }

        public void UpdateBanners(bool _force)
        {
            // Without _force, a banner that was already chosen is kept.
            if (!_force && myFile != null)
                return;
            // Every loaded file is a candidate; with nothing loaded yet, myFile becomes null and
            // the button's sprite stays as it was.
            banners = pictures.Count > 0 ? new List<string>(pictures.Keys) : null;
            myFile = banners != null ? banners.GetRandom() : null;
            if (myFile != null)
                bannerButton.GetComponent<Image>().sprite = pictures[myFile];
        }
    }
}
