/*
 * Defines the platform-neutral contract for an in-app store: subclasses implement the abstract
 * price, payment and restore requests, and report results by calling the protected Raise methods,
 * which fire the public events. Callers subscribe to the events, call RequestPrices, then
 * RequestPayment, and after ItemPurchased call FinalizeSuccessfulPayment with the same product and
 * transaction ids. LocaleLoaded fires at most once per store instance.
 */
using System;

namespace Billing 
{
    public abstract class IStore : IDisposable
    {
        public delegate void ProductInfoReceivedCallback(string productId, string formattedPrice);
        public delegate void ItemPurchasedCallback(string productId, string transactionId);
        public delegate void PaymentFailedCallback(string productId, string transactionId, StoreError errorCode);
        public delegate void RestorePurchasesFinishedCallback();
        public delegate void LocaleLoadedCallback(string locale);

        /// <summary>
        /// Reported through PaymentFailed; StoreIOS passes on the value it receives from native
        /// code unchanged, so the member order fixes which integer maps to which error.
        /// </summary>
        public enum StoreError
        {
            ClientInvalid,
            PaymentCancelled,
            PaymentInvalid,
            PaymentNotAllowed,
            ProductNotAvailable,
            Unknown,
            None,
            ValidationNotAvaialble,
            ValidationFailed
        }

        /// <summary>
        /// Each event starts with a no-op handler, so the Raise methods can invoke it without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event ProductInfoReceivedCallback ProductInfoReceived = new ProductInfoReceivedCallback((string s, string p) => { });
        public event ItemPurchasedCallback ItemPurchased = new ItemPurchasedCallback((string s, string p) => { });
        public event PaymentFailedCallback PaymentFailed = new PaymentFailedCallback((string s, string p, StoreError by) => { });
        public event RestorePurchasesFinishedCallback RestorePurchasesFinished = new RestorePurchasesFinishedCallback(() => { });
        public event LocaleLoadedCallback LocaleLoaded = new LocaleLoadedCallback((string s) => { });

        public abstract void Dispose();

        public abstract void RequestPrices(string[] ids, bool[] consumableTypes);
        public abstract void CancelRequestPrices();
        public abstract bool CanMakePayments();
        public abstract void RequestPayment(string productId);
        public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);
        public abstract bool CanRestorePurchases();
        public abstract void RestorePurchases();

        protected void RaiseProductInfoReceived(string productId, string formattedPrice)
        {
            ProductInfoReceived(productId, formattedPrice);
        }

        protected void RaiseItemPurchased(string productId, string transactionId)
        {
            ItemPurchased(productId, transactionId);
        }

        protected void RaisePaymentFailed(string productId, string transactionId, StoreError error)
        {
            PaymentFailed(productId, transactionId, error);
        }

        protected void RaiseRestorePurchasesFinished()
        {
            RestorePurchasesFinished();
        }

        /// <summary>
        /// Set on the first RaiseLocaleLoaded call and never cleared, so later locales are ignored;
        /// e.g. prices for three products, each arriving with a locale, give one LocaleLoaded
        /// carrying the first locale.
        /// </summary>
        private bool localeLoadedFlag = false;

        protected void RaiseLocaleLoaded(string locale)
        {
            if (!localeLoadedFlag)
            {
                localeLoadedFlag = true;
                LocaleLoaded(locale);
            }
        }
    }
}
