using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Economy
{
    /// <summary>
    /// The economy client between the game and the platform store's billing. No platform billing
    /// exists on this platform, so the store lists no products and answers every purchase unpaid,
    /// with a player message saying so. Only a test's own SetTestPurchase makes the store know a
    /// product and answer its next purchase with a paid receipt; the game server still verifies
    /// that receipt before anything is granted. Answers come on the next frame, as a store's
    /// callbacks do.
    /// </summary>
    public class EconomyManager
    {
        public const int StoreNotStartedCode = 1;
        public const int PurchaseNotPaidCode = 2;

        public delegate void PurchaseResultHandler(string sku, StoreReceipt receipt, PlayerMessage refusal);

        private static EconomyManager instance;

        private readonly List<PlayerMessage> playerMessages = new List<PlayerMessage>();
        private readonly Dictionary<string, StoreReceipt> testPurchases = new Dictionary<string, StoreReceipt>();

        public static EconomyManager GetInstance()
        {
            if (instance == null)
            {
                instance = new EconomyManager();
            }
            return instance;
        }

        public PurchaseProcessingMode processingMode { get; private set; }

        public bool HasStarted()
        {
            return processingMode != PurchaseProcessingMode.None;
        }

        /// <summary>
        /// Connects to the billing of the given store; a later call switches stores.
        /// </summary>
        public void Start(PurchaseProcessingMode mode)
        {
            processingMode = mode;
        }

        /// <summary>
        /// Makes the store know the receipt's product and answer its next purchase with this paid
        /// receipt. For tests only: nothing else sets a purchase.
        /// </summary>
        public void SetTestPurchase(StoreReceipt receipt)
        {
            testPurchases[receipt.Sku] = receipt;
        }

        public bool IsProductInCatalog(string sku)
        {
            return sku != null && testPurchases.ContainsKey(sku);
        }

        /// <summary>
        /// The store's price for the product, or null for a product the store does not list.
        /// </summary>
        public Price GetLocalizedPrice(string sku)
        {
            StoreReceipt receipt;
            if (sku != null && testPurchases.TryGetValue(sku, out receipt))
            {
                return receipt.Price;
            }
            return null;
        }

        /// <summary>
        /// Asks the store to charge the player for the product. The handler gets the receipt of a
        /// paid purchase, or else the player message that tells why it was not paid.
        /// </summary>
        public void Purchase(string sku, uint quantity, PurchaseResultHandler onResult)
        {
            StoreReceipt receipt = null;
            PlayerMessage refusal = null;

            if (!HasStarted())
            {
                refusal = AddPlayerMessage(StoreNotStartedCode, "The store is not available");
            }
            else if (sku != null && testPurchases.TryGetValue(sku, out receipt))
            {
                testPurchases.Remove(sku);
            }
            else
            {
                refusal = AddPlayerMessage(PurchaseNotPaidCode, string.Format("The purchase of {0} x{1} was not paid", sku, quantity));
            }

            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                if (onResult != null)
                {
                    onResult(sku, receipt, refusal);
                }
            });
        }

        /// <summary>
        /// The store's messages not yet acknowledged; acknowledging them removes them.
        /// </summary>
        public List<PlayerMessage> GetPlayerMessages(bool acknowledge)
        {
            List<PlayerMessage> messages = new List<PlayerMessage>(playerMessages);
            if (acknowledge)
            {
                playerMessages.Clear();
            }
            return messages;
        }

        private PlayerMessage AddPlayerMessage(int code, string text)
        {
            PlayerMessage message = new PlayerMessage(code, text);
            playerMessages.Add(message);
            return message;
        }
    }
}
