/*
 * Talks to the platform store through Plugin.InAppBilling to check for and buy one subscription
 * product, whose id is read per platform from application resources. Both methods connect, make
 * one billing call and always disconnect in finally. Both reduce every failure to false instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Plugin.InAppBilling;


namespace BRINOFEN.Base.Services
{
    public class InAppPurchaseService
    {
        public InAppPurchaseService()
        { }

        public async Task<bool> WasItemPurchasedAndStillActive()
        {
            // The resource lookup and cast sit outside the try, so a missing or non-bool
            // SupportInAppPurchases resource throws to the caller.
            if ((bool)Application.Current.Resources["SupportInAppPurchases"] == false)
                return false;

            string productId = Device.RuntimePlatform == "iOS" ? Application.Current.Resources["iOSInAppPurchaseProductId"] as string
                                                               : Application.Current.Resources["AndroidInAppPurchaseProductId"] as string;

            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected) return false;
                
                //check purchases
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                // The subscription counts as active when the store returns at least one
                // subscription purchase with this product id. A null purchase list makes active
                // null, which falls through to false.
                var active = purchases?.Any(p => p.ProductId == productId);
                               
                // purchase found
                if (active == true)
                    return true;

                //no active purchase
                return false;
            }
            catch (InAppBillingPurchaseException) { return false; }
            catch (Exception) { return false; }
            finally
            {
                // Runs even when ConnectAsync returned false or threw.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Gated on CrossInAppBilling.IsSupported rather than the SupportInAppPurchases resource
        /// used by the check above. Returns true only when PurchaseAsync hands back a purchase
        /// object.
        /// </summary>
        public async Task<bool> MakePurchase()
        {
            if (!CrossInAppBilling.IsSupported) return false;

            var billing = CrossInAppBilling.Current;

            try
            {
                // A one-element array holding the platform's product id; only productIds[0] is
                // purchased.
                string[] productIds = { Device.RuntimePlatform == "iOS" ? Application.Current.Resources["iOSInAppPurchaseProductId"] as string
                                                                        : Application.Current.Resources["AndroidInAppPurchaseProductId"] as string };
                string payload = Application.Current.Resources["InAppPurchasePayload"] as string;

                var connected = await billing.ConnectAsync();
                if (!connected) return false;

                // try to purchase item
                var purchase = await billing.PurchaseAsync(productIds[0], ItemType.Subscription);
                if (purchase == null)
                {
                    //Not purchased
                    return false;
                }

                return true;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                //Billing Exception handle this based on the type
                string purchaseError = string.Empty;

                // Maps four PurchaseError values to user-facing text, and any other value leaves
                // the text empty. Every billing error still returns false.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        purchaseError = "Currently the app store seems to be unavailble, please try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        purchaseError = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        purchaseError = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        purchaseError = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            
        }
    }
}
