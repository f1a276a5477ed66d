// Stand-in for the OpenIAB plug-in (in-app billing service): no store is reached, so every
// purchase fails as unpaid unless a test has paid for it. Events are raised synchronously.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
    public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

    public enum OptionsVerifyMode { VERIFY_EVERYTHING }

    public class Options
    {
        public bool checkInventory = true;
        public string[] prefferedStoreNames = new string[0];
        public SearchStrategy storeSearchStrategy;
        public OptionsVerifyMode verifyMode;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public class Purchase
    {
        public string Sku { get; private set; }

        internal Purchase(string sku) { Sku = sku; }
    }

    public class Inventory
    {
        readonly Purchase[] purchases;

        internal Inventory(Purchase[] purchases) { this.purchases = purchases; }

        public Purchase[] GetAllPurchases() { return purchases; }
    }

    public static class OpenIABEventManager
    {
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
#pragma warning disable 67 // the stand-in's inventory query always succeeds
        public static event Action<string> queryInventoryFailedEvent;
#pragma warning restore 67

        internal static void PurchaseSucceeded(Purchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
        internal static void PurchaseFailed(int code, string message) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, message); }
        internal static void InventoryReady(Inventory inv) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inv); }
    }

    public static class OpenIAB
    {
        const int BillingUnavailable = 6;

        static readonly Dictionary<string, string> mappedSkus = new Dictionary<string, string>();
        static readonly List<string> paid = new List<string>();  // one entry pays for one purchase
        static readonly List<string> owned = new List<string>();

        public static void init(Options opts) { }  // nothing to set up without a store

        public static void mapSku(string sku, string storeName, string storeSku)
        {
            mappedSkus[storeName + "/" + sku] = storeSku;
        }

        // Succeeds only for a SKU a test has paid for (using up that payment); otherwise fails
        // with code 6.
        public static void purchaseProduct(string sku, string developerPayload)
        {
            if (sku == null || !paid.Remove(sku))
            {
                OpenIABEventManager.PurchaseFailed(BillingUnavailable, "Billing unavailable");
                return;
            }
            if (!owned.Contains(sku)) owned.Add(sku);
            OpenIABEventManager.PurchaseSucceeded(new Purchase(sku));
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (purchase != null) owned.Remove(purchase.Sku);
        }

        public static void queryInventory()
        {
            OpenIABEventManager.InventoryReady(new Inventory(owned.Select(s => new Purchase(s)).ToArray()));
        }

        public static void queryInventory(string[] skus)
        {
            string[] wanted = skus ?? new string[0];
            Purchase[] found = owned.Where(wanted.Contains).Select(s => new Purchase(s)).ToArray();
            OpenIABEventManager.InventoryReady(new Inventory(found));
        }

        // Test hook, called only by tests: pays for one purchase of the SKU.
        public static void PayForTest(string sku) { paid.Add(sku); }

        // Test hook, called only by tests: forgets payments, owned purchases, and mapped SKUs.
        public static void ResetForTest()
        {
            paid.Clear();
            owned.Clear();
            mappedSkus.Clear();
        }
    }
}
