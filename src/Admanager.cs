/*
 * Wraps AdMob ads and AnySDK analytics behind one component and a set of static calls. Initialize
 * attaches the component to the scene object named Stage Camera. Unity then runs Start, which
 * initializes AnySDK, registers the four AdMob event handlers, preloads an interstitial and a
 * rewarded video, shows a banner, and opens an analytics session for a stored account. Both show
 * methods put the caller's callback into one shared field that the close handlers invoke, so only
 * the callback of the last successful show is live. The static analytics methods use no instance
 * state; they forward string dictionaries to AnySDK analytics by function name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using anysdk;

/// <summary>
/// 广告管理器用来获取和播放广告
/// </summary>
public class Admanager : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize and cleared in OnDestroy; while it is non-null, further Initialize calls
    /// do nothing.
    /// </summary>
    public static Admanager Instance = null;

    /// <summary>
    /// AdMob plugin singleton fetched in InitAdmob. Every ad method below reads it, so they work
    /// only after Start has run.
    /// </summary>
    private admob.Admob ad;

    /// <summary>
    /// Creates the single manager on the first call. Start runs later in Unity's lifecycle, not
    /// inside this call.
    /// </summary>
    public static void Initialize()
    {
        if (Instance != null)
        {
            return;
        }

        //创建广告预制
        var adObj = GameObject.Find("Stage Camera");
        // AddComponent assigns Instance before Start runs, and InitAdmob depends on that when it
        // calls Instance.ShowBannerAd.
        Instance = adObj.AddComponent<Admanager>();
    }

    void Start()
    {
        string appKey = "YOUR_ANYSDK_APP_KEY";
        string appSecret = "YOUR_ANYSDK_APP_SECRET";
        string privateKey = "YOUR_ANYSDK_PRIVATE_KEY";
        string oauthLoginServer = "http://oauth.anysdk.com/api/OauthLoginDemo/Login.php";

        // The SDK is initialized first, so the session and account calls at the end of Start reach
        // an initialized SDK.
        anysdk.AnySDK.getInstance().init(appKey, appSecret, privateKey, oauthLoginServer);
        anysdk.AnySDK.getInstance().setIsAnaylticsEnabled(false);

        //初始化广告
        InitAdmob();

        // The session opens here at launch; OnApplicationFocus closes it when the app loses focus
        // and reopens it when focus returns.
        StartSession();
        SetAccount();
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            StopSession();
        }
        else
        {
            StartSession();
        }
    }

    /// <summary>
    /// 初始化广告
    /// </summary>
    private void InitAdmob()
    {
        ad = admob.Admob.Instance();
        // Handlers are attached before initAdmob and the first loads, so events from those loads
        // are already routed here. OnDestroy detaches the same four.
        ad.bannerEventHandler += this.OnBannerEvent;
        ad.interstitialEventHandler += this.OnInterstitialEvent;
        ad.rewardedVideoEventHandler += this.OnRewardedVideoEvent;
        ad.nativeBannerEventHandler += this.OnNativeBannerEvent;

        ad.initAdmob("YOUR_ADMOB_BANNER_ID", "YOUR_ADMOB_INTERSTITIAL_ID");

        // Preloads both full-screen formats so that ShowFullScreenAd and ShowVideoAd can find them
        // ready.
        LoadAd();

        //显示 admob banner
        Instance.ShowBannerAd(1);
    }

    /// <summary>
    /// These channel checks match only the end of the bundle identifier. For a.b.google only
    /// IsGooglePlay is true, and an identifier with none of the three suffixes makes all three
    /// false.
    /// </summary>
    public bool IsOfficial()
    {
        return Application.bundleIdentifier.EndsWith(".official");
    }

    public bool IsGooglePlay()
    {
        return Application.bundleIdentifier.EndsWith(".google");
    }

    public bool IsAppStore()
    {
        return Application.bundleIdentifier.EndsWith(".ios");
    }

    private void OnInterstitialEvent(string eventName, string msg)
    {


        //增加广告回调
        if (eventName == admob.AdmobEvent.onAdClosed)
        {
            if (_viewOkCallBack != null)
                _viewOkCallBack(true);
        }


    }

    private void OnBannerEvent(string eventName, string msg)
    {
        Debug.Log("handler onAdmobBannerEvent---" + eventName + "   " + msg);
    }

    /// <summary>
    /// Callback from the latest successful ShowVideoAd or ShowFullScreenAd. A later show replaces
    /// it, and a close fires it without clearing it.
    /// </summary>
    System.Action<bool> _viewOkCallBack;//广告观看完毕回调

    /// <summary>
    /// Reset just before each rewarded video is shown and set by its reward event, so the close can
    /// tell a finished view from an early exit.
    /// </summary>
    bool _rewarded;//激励视频看完

    /// <summary>
    /// A close reports true only when the video was watched to its reward, false when it was closed before.
    /// </summary>
    private void OnRewardedVideoEvent(string eventName, string msg)
    {
        // The close reads the flag at the moment it arrives. If the reward event came after the
        // close, the callback would already have received false.
        if (eventName == admob.AdmobEvent.onRewarded)
        {
            _rewarded = true;
        }
        if (eventName == admob.AdmobEvent.onAdClosed)
        {
            if (_viewOkCallBack != null)
                _viewOkCallBack(_rewarded);
        }
        Debug.Log("handler onRewardedVideoEvent---" + eventName + "   " + msg);
    }

    private void OnNativeBannerEvent(string eventName, string msg)
    {
        Debug.Log("handler onAdmobNativeBannerEvent---" + eventName + "   " + msg);
    }

    void OnDestroy()
    {
        // Clearing Instance lets Initialize build a fresh manager. Removing the handlers stops the
        // plugin object from holding delegates to this destroyed component.
        Instance = null;
        ad.bannerEventHandler -= this.OnBannerEvent;
        ad.interstitialEventHandler -= this.OnInterstitialEvent;
        ad.rewardedVideoEventHandler -= this.OnRewardedVideoEvent;
        ad.nativeBannerEventHandler -= this.OnNativeBannerEvent;
    }

    /// <summary>
    /// Shows a loaded rewarded video. When none is ready, it reports false at once and starts a
    /// reload with a separate unit ID. The caller learns the outcome only through callBack.
    /// </summary>
    public void ShowVideoAd(Action<bool> callBack)
    {
        if (ad.isRewardedVideoReady())
        {
            // The flag is reset before the show so that a previous view's reward cannot carry over
            // into this one.
            _rewarded = false;
            ad.showRewardedVideo();
            // Stored after showRewardedVideo returns, so a close raised during that call would
            // find the previous callback.
            _viewOkCallBack = callBack;
        }
        else
        {
            ad.loadRewardedVideo("YOUR_ADMOB_REWARDED_VIDEO_RELOAD_ID");

            if (callBack != null)
                callBack(false);
        }
    }

    /// <summary>
    /// An id of 1 gives a standard banner and any other value gives a medium rectangle. Both sit at
    /// bottom centre with zero offset under the same name.
    /// </summary>
    public void ShowBannerAd(int id)
    {
        if (id == 1)
        {
            ad.showBannerRelative(admob.AdSize.Banner, admob.AdPosition.BOTTOM_CENTER, 0, "defaultBanner");
        }
        else
        {
            ad.showBannerRelative(admob.AdSize.MediumRectangle, admob.AdPosition.BOTTOM_CENTER, 0, "defaultBanner");
        }

    }

    /// <summary>
    /// Called once, from InitAdmob. After that, loads happen only when a show finds nothing ready.
    /// </summary>
    void LoadAd()
    {
        ad.loadInterstitial();
        ad.loadRewardedVideo("YOUR_ADMOB_REWARDED_VIDEO_ID");
    }

    /// <summary>
    /// Follows the same pattern as ShowVideoAd, for interstitials. When one is ready, it shows it
    /// and keeps the callback, which the close handler calls with true. When none is ready, it
    /// reloads and reports false now. Passing no callback also clears the stored one.
    /// </summary>
    public void ShowFullScreenAd(Action<bool> callBack = null)
    {
        if (ad.isInterstitialReady())
        {
            ad.showInterstitial();
            _viewOkCallBack = callBack;
        }
        else
        {
            ad.loadInterstitial();

            if (callBack != null)
                callBack(false);
        }
    }

    public void HideBannerAD(int id)
    {
        // Removes every banner at once; the id argument does not pick one.
        ad.removeAllBanner();
    }


    //统计游戏开始
    static public void StartSession()
    {
        anysdk.AnySDKAnalytics.getInstance().startSession();
    }

    //统计游戏结束
    static public void StopSession()
    {
        anysdk.AnySDKAnalytics.getInstance().stopSession();
    }

    //统计游戏错误数据
    static public void LogError(string errorID, string errorMsg)
    {
        anysdk.AnySDKAnalytics.getInstance().logError(errorID, errorMsg);
    }

    //统计游戏事件
    public static void LogEvent(string eventID, Dictionary<string, string> content)
    {
        anysdk.AnySDKAnalytics.getInstance().logEvent(eventID, content);
    }

    //统计游戏事件的开始
    static public void LogTimedEventBegin(string eventID)
    {
        anysdk.AnySDKAnalytics.getInstance().logTimedEventBegin(eventID);
    }

    //统计游戏事件的结束
    static public void LogTimedEventEnd(string eventID)
    {
        anysdk.AnySDKAnalytics.getInstance().logTimedEventEnd(eventID);
    }



    static public void SubmitLoginGameRole()
    {
        // Sends the role report only when the current user plugin supports submitLoginGameRole;
        // otherwise the call does nothing.
        if (anysdk.AnySDKUser.getInstance().isFunctionSupported("submitLoginGameRole"))
        {
            Dictionary<string, string> submitInfo = new Dictionary<string, string>();
            submitInfo["dataType"] = "1";
            submitInfo["roleId"] = "1";//游戏角色ID
            submitInfo["roleName"] = "1";//游戏角色名称
            submitInfo["roleLevel"] = "1";//游戏角色等级
            submitInfo["zoneId"] = "1";//游戏区服ID
            submitInfo["zoneName"] = "1";//游戏区服名称
            submitInfo["balance"] = "1";//游戏角色拥有虚拟币金额
            submitInfo["partyName"] = "";//游戏角色所属公会名称
            submitInfo["vipLevel"] = "1";//游戏角色vip等级
            submitInfo["roleCTime"] = "-1";//游戏角色创建时间(-1表示获取不到，不传或-1则标识该条数据无效)
            submitInfo["roleLevelMTime"] = "-1";//游戏角色等级变化时间(-1表示获取不到，不传或-1则标识该条数据无效)
            AnySDKParam param = new AnySDKParam(submitInfo);

            // This report goes to the user plugin, unlike the analytics reports below, which all
            // wrap a dictionary the same way and call AnySDKAnalytics by function name.
            AnySDKUser.getInstance().callFuncWithParam("submitLoginGameRole", param);
        }
    }

    /// <summary>
    /// 设置账户
    /// </summary>
    static public void SetAccount()
    {
        Dictionary<string, string> accountInfo = new Dictionary<string, string>();

        // The key persists in PlayerPrefs, so one install keeps one analytics identity across
        // launches. A new GUID is made only when nothing is stored yet.
        string key = PlayerPrefs.GetString("accountkey");

        if (string.IsNullOrEmpty(key))
        {
            key = Guid.NewGuid().ToString();
            PlayerPrefs.SetString("accountkey", key);
        }

        // The same key serves as both account id and account name; the other account fields are
        // fixed values.
        accountInfo["Account_Id"] = key;
        accountInfo["Account_Name"] = key;
        accountInfo["Account_Type"] = "1";
        accountInfo["Account_Level"] = "1";
        accountInfo["Account_Age"] = "22";
        accountInfo["Account_Operate"] = Convert.ToString(0);
        accountInfo["Account_Gender"] = Convert.ToString(2);
        accountInfo["Server_Id"] = "1";
        AnySDKParam param = new AnySDKParam(accountInfo);
        AnySDKAnalytics.getInstance().callFuncWithParam("setAccount", param);
    }

    /// <summary>
    /// 请求充值
    /// <param name="orderID">充值订单id</param>
    /// <param name="money">充值金额</param>
    /// <param name="diamond">充值钻石</param>  
    /// </summary>
    static public void OnChargeRequest(string orderID, double money, int diamond)
    {
        Dictionary<string, string> infoChargeRequest = new Dictionary<string, string>();
        infoChargeRequest["Order_Id"] = orderID;
        infoChargeRequest["Product_Name"] = "coin charge";
        // Numbers become strings through ToString; for example, a money value of 6.0 and a diamond
        // count of 60 go out as "6" and "60", with CNY as the currency.
        infoChargeRequest["Currency_Amount"] = money.ToString();
        infoChargeRequest["Currency_Type"] = "CNY";
        infoChargeRequest["Payment_Type"] = "1";
        infoChargeRequest["Virtual_Currency_Amount"] = diamond.ToString();      //充值获得的虚拟币数量
        AnySDKParam param = new AnySDKParam(infoChargeRequest);
        AnySDKAnalytics.getInstance().callFuncWithParam("onChargeRequest", param);
    }

    //统计仅充值成功
    static public void OnChargeOnlySuccess(string id)
    {
        Dictionary<string, string> infoChargeSuccess = new Dictionary<string, string>();
        // Unlike OnChargeRequest, only the order id comes from the caller; the product, amounts
        // and types are fixed here.
        infoChargeSuccess["Order_Id"] = id;                       //充值订单id
        infoChargeSuccess["Product_Name"] = "test";             //产品名称
        infoChargeSuccess["Currency_Amount"] = Convert.ToString(2d);      //充值金额
        infoChargeSuccess["Currency_Type"] = "1"; //充值类型
        infoChargeSuccess["Payment_Type"] = "1"; //充值使用的渠道类型
        infoChargeSuccess["Virtual_Currency_Amount"] = Convert.ToString(100);  //赠送的虚拟币数量
        AnySDKParam param = new AnySDKParam(infoChargeSuccess);
        AnySDKAnalytics.getInstance().callFuncWithParam("onChargeOnlySuccess", param);
    }

    //统计充值成功
    static public void OnChargeSuccess(string orderID)
    {
        // Sends the order id alone as a single-value parameter, not a dictionary.
        AnySDKAnalytics.getInstance().callFuncWithParam("onChargeSuccess", new AnySDKParam(orderID));
    }

    //统计充值失败
    static public void OnChargeFail()
    {
        Dictionary<string, string> infoChargeFail = new Dictionary<string, string>();
        // Takes no arguments; the order id and the reason it sends are fixed.
        infoChargeFail["Order_Id"] = "123456";   //充值订单id
        infoChargeFail["Fail_Reason"] = "test";               //充值失败的原因
        AnySDKParam param = new AnySDKParam(infoChargeFail);
        AnySDKAnalytics.getInstance().callFuncWithParam("onChargeFail", param);
    }

    //统计购买道具
    static public void OnPurchase(string itemID, string itemType, int count, int amount, string currentType)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Item_Id"] = itemID;     //游戏内的道具id
        info["Item_Type"] = itemType;                              //道具名称
        info["Item_Count"] = count.ToString();                                     //游戏内的道具数量
        // The amount argument goes out as Virtual_Currency, and the currency type is fixed to
        // coin.
        info["Virtual_Currency"] = amount.ToString();              //购买时游戏币数量
        info["Currency_Type"] = "coin";
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("onPurchase", param);
    }

    //统计使用道具
    static public void OnUse(string itemID, string itemType, int count, string reason)
    {

        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Item_Id"] = itemID;     //游戏内的道具id
        info["Item_Type"] = itemType;                                  //用户自己的道具类型
        info["Item_Count"] = count.ToString();                                            //用户自己的道具数量
        info["Use_Reason"] = reason;                                //用户自己使用原因
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("onUse", param);
    }


    //统计获得奖励
    static public void OnReward(string itemID, string itemType, int count, string reason)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        // Uses the same keys as OnUse, Use_Reason included; only the function name onReward tells
        // the two reports apart.
        info["Item_Id"] = itemID; //游戏内的道具id
        info["Item_Type"] = itemType;                           //获得奖励的来源
        info["Item_Count"] = count.ToString();                           //获得奖励的数量
        info["Use_Reason"] = reason;                            //获得奖励原因
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("onReward", param);
    }


    //统计游戏关卡开始
    static public void StartLevel(string levelName)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Level_Id"] = levelName;     //关卡id
        // Seq_Num is always 1, so repeated starts of one level send identical reports.
        info["Seq_Num"] = "1";        //开始序号，这里写1
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("startLevel", param);
    }

    //完成关卡
    static public void FinishLevel(string levelName)
    {
        // The level id goes as a single-value parameter, whereas FailLevel pairs it with a reason
        // in a dictionary.
        AnySDKAnalytics.getInstance().callFuncWithParam("finishLevel", new AnySDKParam(levelName));
    }

    //记录失败
    static public void FailLevel(string levelName, string reason)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Level_Id"] = levelName;     //关卡id
        info["Fail_Reason"] = reason;    //失败原因
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("failLevel", param);
    }

    //统计任务开始
    static public void StartTask(string taskID, TaskType taskType)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Task_Id"] = taskID;
        // The task type is sent as the enum's integer value, so reordering TaskType members would
        // change the numbers reported.
        info["Task_Type"] = Convert.ToString((int)taskType);
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("startTask", param);
    }

    //完成任务
    static public void FinishTask(string taskID)
    {
        AnySDKAnalytics.getInstance().callFuncWithParam("finishTask", new AnySDKParam(taskID));
    }

    //记录任务失败
    static public void FailTask(string taskID, string reason)
    {
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["Task_Id"] = taskID;                  //任务id
        info["Fail_Reason"] = reason;              //失败原因
        AnySDKParam param = new AnySDKParam(info);
        AnySDKAnalytics.getInstance().callFuncWithParam("failTask", param);
    }

}
