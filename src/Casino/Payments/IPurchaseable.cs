namespace Wellezo.Casino.Payments
{
    /// <summary>
    /// Something the player can buy in a store (a Product sells one): its store product id, name
    /// and what it grants. PurchaseableItem is the catalog's implementation.
    /// </summary>
    public interface IPurchaseable
    {
        string pid { get; }

        string name { get; }

        long quantity { get; }

        PurchaseableItem.ProductType productType { get; }
    }
}
