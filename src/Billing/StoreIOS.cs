/*
 * Bridges the abstract store to a native iOS billing library. The constructor hands six static
 * callbacks to native code, and the public overrides copy product and transaction ids into UTF-8
 * native memory for each call and free it afterwards. Native callbacks copy their arguments into
 * managed strings and then queue the work through the supplied beginInvokeOnMainThread action, so
 * subscribers receive events from that dispatcher rather than from the native thread. Received
 * prices are cached per product, so a later purchase can be reported with its price and currency
 * through ItemPurchasedIos. Callbacks reach the object through a static field, so only the most
 * recently constructed store receives them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Billing
{


    public class StoreIOS : IStore
    {
        /// <summary>
        /// Native-side signatures: strings arrive as pointers to UTF-8 text and are converted with
        /// StringUtils before use.
        /// </summary>
        public delegate void ProductInfoReceivedCallbackNative(IntPtr productId, IntPtr formattedPrice, IntPtr price, IntPtr currency, IntPtr locale);
        public delegate void BeforeItemPurchasedCallbackIos();
        public delegate void ItemPurchasedCallbackNative(IntPtr productId, IntPtr transactionId, bool isRestored);
        public delegate void ItemPurchasedCallbackIos(string productId, string price, string currency, string transactionId, bool isRestored);
        public delegate void PaymentFailedCallbackNative(IntPtr productId, IntPtr transactionId, StoreError error);
        public delegate void PromoIAPReceivedCallbackNative(IntPtr productId);
        public delegate void PromoIAPReceivedCallbackIos(string productId);

        /// <summary>
        /// Set by the constructor and cleared by Dispose; the static callbacks use it to find the
        /// store, because native code calls them without an object.
        /// </summary>
        private static StoreIOS instance = null;

        /// <summary>
        /// Raw price and currency strings from the price callback, kept so that ItemPurchasedIos
        /// can report them with a purchase.
        /// </summary>
        private class ProductInfo
        {
            public ProductInfo(string price, string currency)
            {
                Price = price;
                Currency = currency;
            }

            public string Price { get; private set; }
            public string Currency { get; private set; }
        }

        /// <summary>
        /// iOS-only events beyond the base contract, each starting with a no-op handler so it can
        /// be invoked when nobody has subscribed.
        /// </summary>
        public event BeforeItemPurchasedCallbackIos BeforeItemPurchasedIos = new BeforeItemPurchasedCallbackIos(() => { });
        public event ItemPurchasedCallbackIos ItemPurchasedIos = new ItemPurchasedCallbackIos((string s, string price, string currency, string i, bool b) => { });
        public event PromoIAPReceivedCallbackIos PromoIAPReceivedIos = new PromoIAPReceivedCallbackIos(s => { });

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingInit(
            ProductInfoReceivedCallbackNative cb1,
            BeforeItemPurchasedCallbackIos cb2,
            ItemPurchasedCallbackNative cb3,
            PaymentFailedCallbackNative cb4,
            RestorePurchasesFinishedCallback cb5,
            PromoIAPReceivedCallbackNative cb6);

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingDestroy();

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingRequestPrices(IntPtr[] productIDs, int size);

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingCancelRequestPrices();

        [DllImport("__Internal")]
        private static extern bool IOSAppStoreBillingCanMakePayments();

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingRequestPayment(IntPtr productID);

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingFinalizePayment(IntPtr productID, IntPtr transactionId);

        [DllImport("__Internal")]
        private static extern void IOSAppStoreBillingRestoreCompletedTransactions();

        /// <summary>
        /// Filled only in the dispatched part of OnProductInfoReceived and read in the dispatched
        /// part of OnItemPurchased; a repeated product id replaces its earlier entry.
        /// </summary>
        private readonly Dictionary<string, ProductInfo> productInfos = new Dictionary<string, ProductInfo>();

        private readonly Action<Action> beginInvokeOnMainThread;

        /// <summary>
        /// The static instance and the dispatcher are set before native init, so a callback that
        /// arrives during or right after IOSAppStoreBillingInit finds both.
        /// </summary>
        public StoreIOS(Action<Action> beginInvokeOnMainThread)
        {
            instance = this;
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
            IOSAppStoreBillingInit(OnProductInfoReceived, OnBeforeItemPurchased, OnItemPurchased, OnPaymentFailed, OnRestorePurchasesFinished, OnPromoIAPReceived);
        }

        public override void Dispose()
        {

            IOSAppStoreBillingDestroy();
            instance = null;
        }

        /// <summary>
        /// Copies all five strings before queuing, so the queued action holds only managed strings.
        /// On the dispatcher it raises LocaleLoaded first, which takes effect only the first time,
        /// then ProductInfoReceived with the formatted price, and finally caches the raw price and
        /// currency for the product.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(ProductInfoReceivedCallbackNative))]
        private static void OnProductInfoReceived(IntPtr productId, IntPtr formattedPrice, IntPtr price, IntPtr currency, IntPtr locale)
        {
            string productIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(productId);
            string formattedPriceStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(formattedPrice);
            string priceStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(price);
            string currencyStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(currency);
            string localeStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(locale);

            instance.beginInvokeOnMainThread(() =>
            {
                instance.RaiseLocaleLoaded(localeStr);
                instance.RaiseProductInfoReceived(productIdStr, formattedPriceStr);
                instance.productInfos[productIdStr] = new ProductInfo(priceStr, currencyStr);
            });
        }

        /// <summary>
        /// Logs, then forwards this argument-less notice to BeforeItemPurchasedIos through the
        /// dispatcher.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(BeforeItemPurchasedCallbackIos))]
        private static void OnBeforeItemPurchased()
        {
            Plugins.IOSLogger.Log("StoreIOS, OnBeforeItemPurchased");
            instance.beginInvokeOnMainThread(() =>
            {
                instance.BeforeItemPurchasedIos();
            });
        }

        /// <summary>
        /// Raises the generic ItemPurchased for every purchase, restored or not. ItemPurchasedIos
        /// follows only when a price has been cached for the product; e.g. a purchase of an id
        /// never returned by RequestPrices raises ItemPurchased alone.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(ItemPurchasedCallbackNative))]
        private static void OnItemPurchased(IntPtr productId, IntPtr transactionId, bool isRestored)
        {
            string productIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(productId);
            string transactionIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(transactionId);
            Plugins.IOSLogger.Log(string.Format("StoreIOS, OnItemPurchased productId={0} transactionId={1} restored = {2}", productIdStr, transactionIdStr, isRestored));
            instance.beginInvokeOnMainThread(() =>
            {
                instance.RaiseItemPurchased(productIdStr, transactionIdStr);

                ProductInfo productInfo;
                if (instance.productInfos.TryGetValue(productIdStr, out productInfo))
                {
                    instance.ItemPurchasedIos(productIdStr, productInfo.Price, productInfo.Currency, transactionIdStr, isRestored);
                }
            });
        }

        /// <summary>
        /// The error is the enum value passed by native code; it is logged and then passed on
        /// unchanged with the copied ids.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(PaymentFailedCallbackNative))]
        private static void OnPaymentFailed(IntPtr productId, IntPtr transactionId, StoreError error)
        {
            string productIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(productId);
            string transactionIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(transactionId);
            instance.beginInvokeOnMainThread(() =>
            {
                Plugins.IOSLogger.Log(string.Format("StoreIOS, payment {0} failed with error: {1}", productIdStr, error.ToString()));
                instance.RaisePaymentFailed(productIdStr, transactionIdStr, error);
            });
        }

        [AOT.MonoPInvokeCallback(typeof(RestorePurchasesFinishedCallback))]
        private static void OnRestorePurchasesFinished()
        {
            instance.beginInvokeOnMainThread(() =>
            {
                instance.RaiseRestorePurchasesFinished();
            });
        }

        /// <summary>
        /// Passes only the product id on to PromoIAPReceivedIos; no payment is requested here.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(PromoIAPReceivedCallbackNative))]
        private static void OnPromoIAPReceived(IntPtr productId)
        {
            string productIdStr = Plugins.Utils.StringUtils.GetStringFromNativeUtf8(productId);
            instance.beginInvokeOnMainThread(() =>
            {
                instance.PromoIAPReceivedIos(productIdStr);
            });
        }

        /// <summary>
        /// Allocates one native UTF-8 copy per id, passes the array with its length, then frees
        /// every copy once the call returns; e.g. two ids give two allocations, a size of 2 and two
        /// frees.
        /// </summary>
        public override void RequestPrices(string[] ids, bool[] consumableTypes)
        {
            IntPtr[] idsNative = ids.Select(Plugins.Utils.StringUtils.AllocNativeUtf8FromString).ToArray();
            IOSAppStoreBillingRequestPrices(idsNative, ids.Length);

            foreach (IntPtr idNative in idsNative)
            {
                Marshal.FreeHGlobal(idNative);
            }
        }

        public override void CancelRequestPrices()
        {
            IOSAppStoreBillingCancelRequestPrices();
        }

        public override bool CanMakePayments()
        {
            return IOSAppStoreBillingCanMakePayments();
        }

        /// <summary>
        /// The native copy of the id lives only for the duration of the call and is freed right
        /// after it.
        /// </summary>
        public override void RequestPayment(string productId)
        {
            IntPtr productIdPtr = Plugins.Utils.StringUtils.AllocNativeUtf8FromString(productId);
            IOSAppStoreBillingRequestPayment(productIdPtr);
            Marshal.FreeHGlobal(productIdPtr);
        }

        /// <summary>
        /// Takes the product and transaction ids as ItemPurchased delivered them; both native
        /// copies are freed after the call returns.
        /// </summary>
        public override void FinalizeSuccessfulPayment(string productId, string transactionId)
        {
            IntPtr productIdPtr = Plugins.Utils.StringUtils.AllocNativeUtf8FromString(productId);
            IntPtr transactionIdPtr = Plugins.Utils.StringUtils.AllocNativeUtf8FromString(transactionId);
            IOSAppStoreBillingFinalizePayment(productIdPtr, transactionIdPtr);
            Marshal.FreeHGlobal(productIdPtr);
            Marshal.FreeHGlobal(transactionIdPtr);
        }

        /// <summary>
        /// Returns true unconditionally on this platform.
        /// </summary>
        public override bool CanRestorePurchases()
        {
            return true;
        }

        public override void RestorePurchases()
        {
            IOSAppStoreBillingRestoreCompletedTransactions();
        }
    }
}
