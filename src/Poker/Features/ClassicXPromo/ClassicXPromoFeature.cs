/*
 * Reads saved classic login credentials as a JSON string through a platform driver and turns them
 * into a typed credentials object based on the social network id. ConsumeClassicLoginCredentials
 * drives the flow. ReadClassicLoginCredentials fetches and parses the string and also reports
 * whether the stored copy must be deleted. The integer "sn" then selects a Credentials subclass in
 * GetCredentials. The finally block removes stored data whenever a non-empty string was read, even
 * if the network is missing or unknown. Callers then call Cache on the returned object to push its
 * values into the matching user store.
 */
#region Imports

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Utility;

#endregion

namespace Wellezo.Poker.Features.ClassicXPromo {

  [CasinoFeature("ClassicXPromo")]
  public class ClassicXPromoFeature : InstantFeature {

    #region Constants

    public const string Name = "ClassicXPromo";
    public const string Channel = "ClassicXPromoFeature";

    #endregion

    #region Fields

    /// <summary>
    /// Created once per instance from Driver(); every read and delete in this class goes through
    /// it.
    /// </summary>
    private readonly IClassicXPromoDriver driver = Driver();

    #endregion

    #region Constructors

    public ClassicXPromoFeature() 
    {
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Returns the Android driver for every build, so NoopClassicXPromoDriver is never chosen here.
    /// </summary>
    private static IClassicXPromoDriver Driver() 
    {
      return new ClassicXPromoAndroidDriver();
    }

    #endregion

    #region Interface

    /// <summary>
    /// Returns null when nothing is stored, when "sn" is absent, or when "sn" maps to an
    /// unsupported network. Any non-empty read is still deleted afterwards, so credentials are
    /// consumed once whether or not they could be used.
    /// </summary>
    public ICredentials ConsumeClassicLoginCredentials() 
    {

      // Starts false so that an empty read, or an exception thrown before reading, leaves the
      // stored data in place.
      bool deleteCredentials = false;
      
      try 
      {

        JSONDictionary credentials;

        if (!ReadClassicLoginCredentials(out credentials, out deleteCredentials)) 
        {
          Singleton<Log>.instance.Channel(Channel, "class=\"ClassicXPromoFeature\" method=\"ConsumeClassicLoginCredentials\" msg=\"Read no classic login credentials.\"");
          return null;
        }
        
        // -1 marks a missing "sn" key. Any other integer is cast to SNID unchecked, and values
        // that GetCredentials does not match fall to its default branch.
        int intSN = credentials.GetInt("sn", -1);
        
        if (intSN == -1) 
        {
          Singleton<Log>.instance.Error(Channel, (object) "class=\"ClassicXPromoFeature\" method=\"ConsumeClassicLoginCredentials\" msg=\"Could not find social network key\" dictionary=\"{0}\"", Json.Serialize(credentials));
          return null;
        }

        SNID sn = (SNID)intSN;
        ICredentials result;
        
        if (!GetCredentials(sn, credentials, out result)) 
        {
          return null;
        }
        
        Singleton<Log>.instance.Channel(Channel, "class=\"ClassicXPromoFeature\" method=\"ConsumeClassicLoginCredentials\" msg=\"Returning classic login credentials.\" sn={0}", intSN);
        
        return result;

      } 
      finally 
      {

        // Runs after every return above, including the null returns, so deletion depends only on
        // whether a non-empty string was read.
        if (deleteCredentials) 
        {
          Singleton<Log>.instance.Channel(Channel, "class=\"ClassicXPromoFeature\" method=\"ConsumeClassicLoginCredentials\" msg=\"Deleting classic login credentials.\"");
          DeleteClassicLoginCredentials();
        }

      }

    }
    
    private bool ReadClassicLoginCredentials(out JSONDictionary credentials, out bool deleteCredentials) 
    {
      
      string sCredentials = driver.ReadClassicLoginCredentials();
      
      if (string.IsNullOrEmpty(sCredentials)) 
      {
        deleteCredentials = false;
        credentials = null;
        return false;
      }

      // Set before parsing. Out parameters write straight to the caller's variable, so if the
      // JSONDictionary constructor throws, deletion still happens in the caller's finally.
      deleteCredentials = true;
      credentials = new JSONDictionary(sCredentials);

      return true;

    }

    private void DeleteClassicLoginCredentials() 
    {
      driver.DeleteClassicLoginCredentials();
    }
    
    /// <summary>
    /// The dictionary is handed to the subclass without inspection, so missing fields only show up
    /// later when Cache returns false.
    /// </summary>
    private bool GetCredentials(SNID sn, JSONDictionary dict, out ICredentials credentials) 
    {
      
      credentials = null;
      
      switch (sn) 
      {
      case SNID.Facebook:
        credentials = new FacebookCredentials(dict);
        return true;
      case SNID.SecureGuest:
        credentials = new SecureGuestCredentials(dict);
        return true;
      case SNID.Guest:
        credentials = new GuestCredentials(dict);
        return true;
      default:
        Singleton<Log>.instance.Error("class=ClassicXPromoFeature method=CacheClassicLoginCredentials msg=\"Invalid social network\" sn=\"{0}\"", sn);
        return false;
      }

    }

    #endregion

    #region Credential Types

    /// <summary>
    /// Cache stores the values for the network given by sn and reports whether that succeeded.
    /// </summary>
    public interface ICredentials 
    {
      bool Cache();
      SNID sn { get; }
    }

    private abstract class Credentials : ICredentials 
    {
      public SNID sn { get; private set; }
      protected JSONDictionary dictionary { get; private set; }

      protected Credentials(SNID sn, JSONDictionary dictionary) 
      {
        this.sn = sn;
        this.dictionary = dictionary;
      }

      public abstract bool Cache();

      public override string ToString() 
      {

        return dictionary.ToString();
      }
    }

    private sealed class FacebookCredentials : Credentials 
    {

      public FacebookCredentials(JSONDictionary dictionary) : base(SNID.Facebook, dictionary) 
      {
      }
      
      /// <summary>
      /// Needs both "uid" and "accessToken" to be non-empty; otherwise it returns false and stores
      /// nothing.
      /// </summary>
      public override bool Cache() 
      {

        string uid = dictionary.GetString("uid", string.Empty);
        string accessToken = dictionary.GetString("accessToken", string.Empty);

        if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(accessToken)) 
        {
          return false;
        }

        FacebookUser.StoreCredentials(uid, accessToken);

        return true;

      }
    }

    private sealed class SecureGuestCredentials : Credentials 
    {

      public SecureGuestCredentials(JSONDictionary dictionary) : base(SNID.SecureGuest, dictionary) 
      {
      }
      
      /// <summary>
      /// Needs both "uname" and "pass" to be non-empty; otherwise it returns false and stores
      /// nothing.
      /// </summary>
      public override bool Cache() 
      {

        string uname = dictionary.GetString("uname", string.Empty);
        string pass = dictionary.GetString("pass", string.Empty);
        
        if (string.IsNullOrEmpty(uname) || string.IsNullOrEmpty(pass)) 
        {
          return false;
        }
        
        SecureGuestUser.StoreCachedCredentials(uname, pass);
        
        return true;

      }
    }

    private sealed class GuestCredentials : Credentials 
    {

      public GuestCredentials(JSONDictionary dictionary) : base(SNID.Guest, dictionary) 
      {
      }
      
      /// <summary>
      /// Guest login needs no stored values, so caching succeeds without reading the dictionary.
      /// </summary>
      public override bool Cache() 
      {
        return true;
      }
    }
    
    #endregion

  }

}
