/*
 * Three package kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace Wellezo.Poker.Features.CustomSale
{
	public enum PackageType
	{
		PurchasablePackage,
		W2EPackage,
		FreeGrantPackage
	}
}
