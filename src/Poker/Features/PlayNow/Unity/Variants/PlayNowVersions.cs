/*
 * Four selectable PlayNow variants, each reporting its own number so FirstTimeInVariant detects a
 * switch. Variants 1 to 3 differ only in the wallet share allowed on a first buy-in (all, 65%,
 * 30%). Variant 4 keeps the full wallet but tightens the chip check.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Lobby;


namespace Wellezo.Poker.Features.PlayNow.Unity.Variants
{
	[FeatureVariant( typeof ( PlayNow ), 1)]
	public class PlayNowVariant1 : PlayNow
	{
		protected override float initialBuyinWalletLimit{ get{ return 1f; }}
		protected override uint variant{ get{ return 1; } }
	}

	[FeatureVariant( typeof( PlayNow ), 2)]
	public class PlayNowVariant2 : PlayNow
	{
		protected override float initialBuyinWalletLimit{ get{ return 0.65f; }}
		protected override uint variant{ get{ return 2; } }
	}

	[FeatureVariant( typeof( PlayNow ), 3)]
	public class PlayNowVariant3 : PlayNow
	{
		protected override float initialBuyinWalletLimit{ get{ return 0.3f; }}
		protected override uint variant{ get{ return 3; } }
	}

	[FeatureVariant( typeof( PlayNow ), 4)]
	public class PlayNowVariant4 : PlayNow
	{
		protected override uint variant{ get{ return 4; } }

		protected override bool DoesUserHaveEnoughChips( long minBuyIn, long walletSize )
		{
			LobbyConfig cfg = ScriptableObjectSingleton<LobbyConfig>.instance;
			// The wallet must cover the max buy-in, so a 100 minimum with multiplier 20 needs 2000
			// chips instead of 100.
			return ( minBuyIn * cfg.defaultMaxBuyInMultiplier ) <= walletSize;
		}
	}
}
