using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouterWindow : WindowBase
    {
        public Button bannerButton;
        public List<string> banners;
        public string myFile;

        public void UpdateBanners(bool _force)
        {
        }
    }
}
