using System;

namespace Wellezo.Casino.Network
{
  /// <summary>
  /// Abstract base class for generic request structure. Derive from this class and implement 
  /// <see cref="GetRequest()"/>, <see cref="ValidateResponse(AjaxResponse)"/>, and <see cref="HandleFailure(AjaxResponse)"/>
  /// methods to add new requests. AjaxRequestHandler will handle sending the request and validating the AjaxResponse from 
  /// the server. The validated response will be supplied to sendRequest method via a callback for actual handling of the response.
  /// </summary>
  /// <typeparam name="T">Type of the data the ResponseHandler returns on a valid AJAX call.</typeparam>
  public abstract class AjaxRequestHandler<T>
  {
    //Callbacks if any
    private Action<T> successCallback;
    /// <summary>
    /// Both callbacks are optional and are replaced on every SendRequest.
    /// </summary>
    private Action failureCallback;

    //Internal properties
    private AjaxRequest request;
    /// <summary>
    /// Holds the result of the last validation and is reset to default(T) on each send.
    /// </summary>
    private T validatedData;

    /// <summary>
    /// Returns the request to be sent
    /// </summary>
    protected abstract AjaxRequest GetRequest ();

    /// <summary>
    /// Validates the response received to see if it's proper and returns a correctly formatted data structure.
    /// </summary>
    protected abstract T ValidateResponse (AjaxResponse response);

    /// <summary>
    /// Handles the response when the AJAX call fails either due to network issues or due to improper response.
    /// </summary>
    protected abstract void HandleFailure (AjaxResponse response);

    /// <summary>
    /// Constructor
    /// </summary>
    public AjaxRequestHandler () { }

    /// <summary>
    /// Sends the request defined through <see cref="GetRequest()"/>. <see cref="ValidateResponse(AjaxResponse)"/> is used to validate the response received
    /// from the server and <see cref="HandleFailure(AjaxResponse)"/> is used to incase of network issues or improper response. The optional successCallback
    /// is useful to access validated data sent by the response handler in the part of the project using it.
    /// </summary>
    /// <param name="successCallback">An optional success callback</param>
    /// <param name="failureCallback">An optional failure callback</param>
    public void SendRequest (Action<T> successCallback, Action failureCallback)
    {
      this.successCallback = successCallback;
      this.failureCallback = failureCallback;

      //Clear up the previous request and data if any.
      if (request != null)
      {
        // Cancels the previous request first, so only the newest request reports back.
        request.Cancel();
      }
      validatedData = default(T);

      //Create a new request and send.
      request = GetRequest();
      request.Send(new AjaxResponseDataValidator(InternalValidateResponse), new AjaxResponseHandler(InternalSuccessHandler), new AjaxResponseHandler(InternalFailureHandler));
    }

    /// <summary>
    /// Cancels a non started or a in-flight request from completing. Handlers are guaranteed to be not called after calling this.
    /// </summary>
    public void CancelRequest ()
    {
      if (request != null)
      {
        request.Cancel();
      }
    }

    /// <summary>
    /// Callback called on the validation of the response.
    /// </summary>
    private bool InternalValidateResponse (AjaxResponse response)
    {
      // Returning null signals an invalid response. For a non-nullable value type T the check
      // below is always true.
      validatedData = ValidateResponse(response);
      return (validatedData != null);
    }

    /// <summary>
    /// Success callback
    /// </summary>
    private void InternalSuccessHandler (AjaxResponse response)
    {
      //If a success callback is available, pass the data returned by the validation. 
      if (successCallback != null)
        successCallback(this.validatedData);
    }

    /// <summary>
    /// Failure callback
    /// </summary>
    private void InternalFailureHandler (AjaxResponse response)
    {
      //Sub-classes can override this class to provide proper reaction for error conditions
      HandleFailure(response);

      // The subclass HandleFailure always runs before the optional caller callback.
      if (failureCallback != null)
        failureCallback();
    }
  }
}
