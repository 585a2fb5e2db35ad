// Stand-in for the AdMob plugin (namespace admob): no ad is fetched; shows print what would appear.
using System.Collections.Generic;
using UnityEngine;

namespace admob
{
    public delegate void AdmobEventHandler(string eventName, string msg);

    public static class AdmobEvent
    {
        public const string onAdClosed = "onAdClosed";
        public const string onRewarded = "onRewarded";
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize("Banner");
        public static readonly AdSize MediumRectangle = new AdSize("MediumRectangle");

        public string Name { get; private set; }

        private AdSize(string name)
        {
            Name = name;
        }
    }

    public static class AdPosition
    {
        public const int BOTTOM_CENTER = 8;
    }

    public class Admob
    {
        private static Admob _instance;

        public event AdmobEventHandler bannerEventHandler;
        public event AdmobEventHandler interstitialEventHandler;
        public event AdmobEventHandler rewardedVideoEventHandler;
        public event AdmobEventHandler nativeBannerEventHandler;

        private GameObject _host;
        private string _interstitialId;
        private string _rewardedVideoId;
        private bool _interstitialReady;
        private bool _rewardedVideoReady;
        // Set by a test: the player closes the videos shown from then on before their end, so they give no reward.
        internal bool ClosesVideoEarly;
        // A close waits in Queued, moves to Due at the next runner frame and is raised on the one after.
        internal List<AdmobEventHandler> Queued = new List<AdmobEventHandler>();
        internal List<AdmobEventHandler> Due = new List<AdmobEventHandler>();

        public static Admob Instance()
        {
            if (_instance == null || !_instance._host)
            {
                _instance = new Admob();
                _instance._host = new GameObject("[admob]");
                Object.DontDestroyOnLoad(_instance._host);
                _instance._host.AddComponent<AdmobRunner>().Ad = _instance;
            }
            return _instance;
        }

        public void initAdmob(string bannerId, string interstitialId)
        {
            _interstitialId = interstitialId;
        }

        public void loadInterstitial()
        {
            // The ad is ready at once with no request sent, whereas the AdMob plugin must first
            // load it over the network.
            _interstitialReady = true;
        }

        public void loadRewardedVideo(string id)
        {
            _rewardedVideoId = id;
            _rewardedVideoReady = true;
        }

        public bool isInterstitialReady()
        {
            return _interstitialReady;
        }

        public bool isRewardedVideoReady()
        {
            return _rewardedVideoReady;
        }

        public void showInterstitial()
        {
            if (!_interstitialReady)
            {
                return;
            }
            _interstitialReady = false;
            System.Console.WriteLine("[ad] interstitial " + _interstitialId);
            Queued.Add((e, m) => Raise(interstitialEventHandler, e, m));
        }

        public void showRewardedVideo()
        {
            if (!_rewardedVideoReady)
            {
                return;
            }
            _rewardedVideoReady = false;
            System.Console.WriteLine("[ad] rewarded video " + _rewardedVideoId);
            bool watched = !ClosesVideoEarly;
            Queued.Add((e, m) =>
            {
                if (watched)
                {
                    Raise(rewardedVideoEventHandler, AdmobEvent.onRewarded, "");
                }
                Raise(rewardedVideoEventHandler, e, m);
            });
        }

        public void showBannerRelative(AdSize size, int position, int marginY, string instanceName)
        {
            string where = position == AdPosition.BOTTOM_CENTER ? "bottom centre" : "position " + position;
            System.Console.WriteLine("[ad] banner " + size.Name + " at " + where);
        }

        public void removeAllBanner()
        {
            System.Console.WriteLine("[ad] banners removed");
        }

        private static void Raise(AdmobEventHandler handler, string eventName, string msg)
        {
            if (handler != null)
            {
                handler(eventName, msg);
            }
        }
    }

    internal class AdmobRunner : MonoBehaviour
    {
        internal Admob Ad;

        private void Update()
        {
            var now = Ad.Due;
            Ad.Due = Ad.Queued;
            Ad.Queued = new List<AdmobEventHandler>();
            foreach (var close in now)
            {
                close(AdmobEvent.onAdClosed, "");
            }
        }
    }
}
