/*
 * Sells coin packs and an ad-removal product through the OpenIAB billing plugin, and restores the
 * ad-removal purchase. Each buy or restore first runs a connectivity probe coroutine, and the real
 * action runs only if the probe succeeds and the plugin is already initialised. The chosen product
 * is kept in selectedSku, which the billing event handlers read. A success credits coins and
 * consumes the purchase, while a failure with code 7 queries the inventory, consumes old purchases
 * and buys selectedSku again. Messages and loaders go to the garage screen while garagePanel is
 * active, and to the login screen otherwise.
 */
using OnePF;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class IAPManager:MonoBehaviour
{
    public GameObject noAdsButton;

    public GameObject restorePurchaseButton;

    public GameObject garagePanel;

    public Text coinsText;

    public ToastAnimator toast;

    public Text toastText;

    /// <summary>
    /// Set once InitializeOpenIAB has attached the handlers and called OpenIAB.init. InternetCheck
    /// runs its callback only while this is true.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Set by a restore request and cleared at the start of the next inventory success.
    /// NoAdsPurchased shows its message only while this is false.
    /// </summary>
    private bool restoreClicked = false;

    private string coins1K = "driftbike.coins.1k";

    private string coins5K = "driftbike.coins.5k";

    private string coins10K = "driftbike.coins.10k";

    private string coins50K = "driftbike.coins.50k";

    /// <summary>
    /// Empty means no purchase is pending. The public Purchase methods set it, and a success or a
    /// failure other than code 7 clears it. An inventory success buys it again if it is not empty.
    /// </summary>
    private string selectedSku = string.Empty;

    private void Start()
    {
        noAdsButton.SetActive(true);
        restorePurchaseButton.SetActive(true);
        // Silent probe at startup. Either successful branch leaves the plugin initialised, either
        // through the callback or through the direct call in the else branch.
        StartCoroutine(InternetCheck(false, InitializeOpenIAB));
    }
    /// <summary>
    /// A request to a public site stands in for a connectivity test. If the plugin is not yet
    /// initialised, a successful probe only initialises it and drops the callback, so the user is
    /// asked to tap again.
    /// </summary>
    private IEnumerator InternetCheck(bool showMessage, Action callback)
    {
        WWW www = new WWW("https://www.google.com");
        yield return www;

        if (www.error != null)
        {
            if (showMessage)
            {
                if (garagePanel.activeSelf)
                {
                    GarageManager.Instance.ShowMessage("Please check your internet");
                    GarageManager.Instance.garageLoader.SetActive(false);
                }
                else
                {
                    LoginManager.Instance.ShowToast("Please check your internet");
                    LoginManager.Instance.loader.SetActive(false);
                }
            }
        }
        else if (initialized)
        {
            callback();
        }
        else
        {
            InitializeOpenIAB();

            if (showMessage)
            {
                if (garagePanel.activeSelf)
                {
                    GarageManager.Instance.ShowMessage("Please try again");
                    GarageManager.Instance.garageLoader.SetActive(false);
                }
                else
                {
                    LoginManager.Instance.ShowToast("Please try again");
                    LoginManager.Instance.loader.SetActive(false);
                }
            }
        }
    }
    private void InitializeOpenIAB()
    {
        // Guards against attaching each handler a second time.
        if (initialized)
        {
            return;
        }
        OpenIABEventManager.purchaseFailedEvent += OpenIABEventManager_purchaseFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent += OpenIABEventManager_purchaseSucceededEvent;
        OpenIABEventManager.queryInventorySucceededEvent += OpenIABEventManager_queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += OpenIABEventManager_queryInventoryFailedEvent;
        Options options = new Options();
        options.checkInventory = false;
        // Each local SKU maps to the same SKU string in the Google store.
        OpenIAB.mapSku(coins1K, OpenIAB_Android.STORE_GOOGLE, "driftbike.coins.1k");
        OpenIAB.mapSku(coins5K, OpenIAB_Android.STORE_GOOGLE, "driftbike.coins.5k");
        OpenIAB.mapSku(coins10K, OpenIAB_Android.STORE_GOOGLE, "driftbike.coins.10k");
        OpenIAB.mapSku(coins50K, OpenIAB_Android.STORE_GOOGLE, "driftbike.coins.50k");
        OpenIAB.mapSku("driftbike.noads", OpenIAB_Android.STORE_GOOGLE, "driftbike.noads");
        options.prefferedStoreNames = new string[1]
        {
            OpenIAB_Android.STORE_GOOGLE
        };
        options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
        options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, "YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        OpenIAB.init(options);
        initialized = true;
    }
    private void OnDisable()
    {
        // Detaches handlers only if they were attached, but initialized stays true.
        if (initialized)
        {
            OpenIABEventManager.purchaseFailedEvent -= OpenIABEventManager_purchaseFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent -= OpenIABEventManager_purchaseSucceededEvent;
            OpenIABEventManager.queryInventorySucceededEvent -= OpenIABEventManager_queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent -= OpenIABEventManager_queryInventoryFailedEvent;
        }
    }
    private void OpenIABEventManager_queryInventoryFailedEvent(string obj)
    {
        LoginManager.Instance.ShowToast("Failed to restore purchases");
    }
    /// <summary>
    /// Ad-removal entries apply the ad removal again, and every other owned purchase is consumed so
    /// it can be bought again. The pending SKU is then bought again.
    /// </summary>
    private void OpenIABEventManager_queryInventorySucceededEvent(Inventory obj)
    {
        if (restoreClicked)
        {
            LoginManager.Instance.ShowToast("Purchases Restored");
            restoreClicked = false;
        }
        Purchase[] allPurchases = obj.GetAllPurchases();
        foreach (Purchase purchase in allPurchases)
        {
            if (purchase.Sku == "driftbike.noads")
            {
                NoAdsPurchased();
            }
            else
            {
                OpenIAB.consumeProduct(purchase);
            }
        }
        if (selectedSku != string.Empty)
        {
            OpenIAB.purchaseProduct(selectedSku, string.Empty);
        }
    }
    /// <summary>
    /// The coin amount comes from the SKU, so coins5K credits 5000.
    /// </summary>
    private void OpenIABEventManager_purchaseSucceededEvent(Purchase obj)
    {
        ShowMessage("Purchase complete");
        if (obj.Sku == coins1K)
        {
            StartCoroutine(AddCoinsToAccount(1000));
        }
        else if (obj.Sku == coins5K)
        {
            StartCoroutine(AddCoinsToAccount(5000));
        }
        else if (obj.Sku == coins10K)
        {
            StartCoroutine(AddCoinsToAccount(10000));
        }
        else if (obj.Sku == coins50K)
        {
            StartCoroutine(AddCoinsToAccount(50000));
        }
        else if (obj.Sku == "driftbike.noads")
        {
            LoginManager.Instance.loader.SetActive(false);
            NoAdsPurchased();
        }
        // Coin packs are consumed so they can be bought again. The ad-removal purchase stays
        // owned, so a restore can find it.
        if (obj.Sku != "driftbike.noads")
        {
            OpenIAB.consumeProduct(obj);
        }
        selectedSku = string.Empty;
    }
    private void OpenIABEventManager_purchaseFailedEvent(int arg1, string arg2)
    {
        // Whichever loader _Purchase showed is hidden.
        if (garagePanel.activeSelf)
        {
            GarageManager.Instance.garageLoader.SetActive(false);
        }
        else
        {
            LoginManager.Instance.loader.SetActive(false);
        }
        // With code 7 on a coin pack, selectedSku is kept, so the inventory success handler
        // consumes the owned items and then buys it again.
        if (arg1 == 7 && selectedSku != "driftbike.noads")
        {
            OpenIAB.queryInventory();
        }
        else
        {
            ShowMessage("Purchase Failed");
            selectedSku = string.Empty;
        }
    }
    public void Purchase1KCoins()
    {
        selectedSku = coins1K;
        _Purchase();
    }
    public void Purchase5KCoins()
    {
        selectedSku = coins5K;
        _Purchase();
    }
    public void Purchase10KCoins()
    {
        selectedSku = coins10K;
        _Purchase();
    }
    public void Purchase50KCoins()
    {
        selectedSku = coins50K;
        _Purchase();
    }
    public void PurchaseNoAds()
    {
        selectedSku = "driftbike.noads";
        _Purchase();
    }
    /// <summary>
    /// Shows the loader before the probe. It is hidden by a probe failure, the purchase failure
    /// handler or AddCoinsToAccount.
    /// </summary>
    private void _Purchase()
    {
        if (garagePanel.activeSelf)
        {
            GarageManager.Instance.garageLoader.SetActive(true);
        }
        else
        {
            LoginManager.Instance.loader.SetActive(true);
        }
        StartCoroutine(InternetCheck(true,  () =>
        {
            OpenIAB.purchaseProduct(selectedSku, string.Empty);
        }));
    }
    public void RestorePurchase()
    {
        StartCoroutine(InternetCheck(true, _RestorePurchase));
    }
    private void _RestorePurchase()
    {
        // Queries only the ad-removal SKU. The catch covers only exceptions thrown during the
        // call, and failures reported later arrive through queryInventoryFailedEvent.
        try
        {
            restoreClicked = true;
            string[] skus = new string[1]
            {
            "driftbike.noads"
            };
            OpenIAB.queryInventory(skus);
        }
        catch (Exception)
        {
            LoginManager.Instance.ShowToast("Failed to restore purchases");
        }
    }
    private void ShowMessage(string msg)
    {
        if (garagePanel.activeSelf)
        {
            GarageManager.Instance.ShowMessage(msg);
        }
        else
        {
            LoginManager.Instance.ShowToast(msg);
        }
    }
    private void NoAdsPurchased()
    {
        noAdsButton.SetActive(false);
        if (!restoreClicked)
        {
            ShowMessage("Ads removed");
        }
        AdControllerScript.Instance.RemoveAds();
    }
    /// <summary>
    /// Credits the local balance at once, then posts the amount to the server with the session
    /// token. If the response is empty or its result is false, the amount is kept in PlayerPrefs
    /// instead.
    /// </summary>
    private IEnumerator AddCoinsToAccount(int coins)
    {
        GarageManager.Instance.Coins += coins;
        WWWForm addCoinForm = new WWWForm();
        addCoinForm.AddField("login_id", UserData.loginid);
        // The score and distance fields go as zero, and only coins carries a value.
        addCoinForm.AddField("current_score", 0);
        addCoinForm.AddField("drift_distance", 0);
        addCoinForm.AddField("coins", coins);
        // Takes the form's own headers so its content type is kept, then adds the token.
        Dictionary<string, string> headers = addCoinForm.headers;
        byte[] data = addCoinForm.data;
        headers["token"] = UserData.headerToken;
        WWW addCoinRequest = new WWW(ServiceURL.UpdateScore, data, headers);
        yield return addCoinRequest;
        // Runs after the request returns, whatever its outcome.
        GarageManager.Instance.garageLoader.SetActive(false);
        GarageManager.Instance.purchaseMade = true;
        if (!string.IsNullOrEmpty(addCoinRequest.text))
        {
            JSONNode addCoinResponse = JSON.Parse(addCoinRequest.text);
            bool isSuccessful = addCoinResponse["result"].AsBool;
            if (!isSuccessful)
            {
                AddToPrefs(coins);
            }
        }
        else
        {
            AddToPrefs(coins);
        }
    }
    /// <summary>
    /// Adds to any amount already saved, so 1000 on top of a saved 500 gives 1500. Without a saved
    /// amount, it starts from this amount.
    /// </summary>
    private void AddToPrefs(int coins)
    {
        if (PlayerPrefs.HasKey("SavedCoins"))
        {
            PlayerPrefs.SetInt("SavedCoins", PlayerPrefs.GetInt("SavedCoins") + coins);
        }
        else
        {
            PlayerPrefs.SetInt("SavedCoins", coins);
        }
    }
}
