/*
 * Requests the AjaxMessagingManager feature on Start. Once it arrives, a coroutine repeatedly
 * waits the manager's lobby idle time, calls OnLobbyIdle and starts the wait again. OnDestroy
 * cancels the pending request and clears stillValid so a late callback starts no loop.
 */
namespace Wellezo.Poker.UI.Messaging
{
using Wellezo.Casino;
using Wellezo.Casino.Unity;

using System.Collections;

using UnityEngine;

public class LobbyIdleTimer : Behavior
{
    private AjaxMessagingManager manager;
    private bool stillValid;

    private Wellezo.Casino.Utility.ICancelable messagingManagerFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

    private void Start()
    {
        this.stillValid = true;
        this.messagingManagerFeatureRequest = CasinoApp.instance.features.Request<AjaxMessagingManager>((x) => this.OnFeatureLoaded(x), false);
    }

    private void OnDestroy()
    {
        this.messagingManagerFeatureRequest.Cancel();
        this.stillValid = false;
    }

    private IEnumerator StartCountdown(long countDownAmount)
    {
        // WaitForSeconds takes a float, so the long is converted; a value of 300 waits five
        // minutes.
        yield return new UnityEngine.WaitForSeconds(countDownAmount);

        if (this.stillValid && this.manager != null)
        {
            this.manager.OnLobbyIdle();
        }

        this.StartCoroutine(this.StartCountdown(this.manager.GetLobbyIdleTime()));
    }

    private void OnFeatureLoaded(AjaxMessagingManager manager)
    {
        if (this.stillValid)
        {
            this.manager = manager;
            this.StartCoroutine(this.StartCountdown(this.manager.GetLobbyIdleTime()));
        }
    }
}
}
