/*
 * Implements IClassicXPromoDriver without any storage. Reading only logs to the feature's channel
 * and returns null, which ClassicXPromoFeature treats as "no credentials" and so never asks to
 * delete. Deleting only logs.
 */
#region Imports

using Wellezo.Casino;
using Wellezo.Casino.Utility;

#endregion

namespace Wellezo.Poker.Features.ClassicXPromo {

  public sealed class NoopClassicXPromoDriver : IClassicXPromoDriver {

    #region Constructors

    public NoopClassicXPromoDriver() 
    {
    }

    #endregion

    #region Interface

    public string ReadClassicLoginCredentials() 
    {
      Singleton<Log>.instance.Channel(ClassicXPromoFeature.Channel, "class=\"NoopClassicXPromoDriver\" method=\"ReadClassicLoginCredentials\" msg=\"Reading is unsupported. Performing no-op.\"");
      return null;
    }
    
    public void DeleteClassicLoginCredentials() {
      Singleton<Log>.instance.Channel(ClassicXPromoFeature.Channel, "class=\"NoopClassicXPromoDriver\" method=\"DeleteClassicLoginCredentials\" msg=\"Deleting is unsupported. Performing no-op.\"");
    }
    
    #endregion

  }

}
