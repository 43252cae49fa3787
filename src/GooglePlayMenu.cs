/*
 * Shows either a settings button or a sign-in button, depending on whether the Google Play user is
 * logged in. The buttons are refreshed on Awake and, while the menu is enabled, on every auth
 * status change. Opening achievements passes a callback that waits for the user to be logged out,
 * then records the logout and refreshes the buttons.
 */
using System.Collections;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using UnityEngine;
using GooglePlayGames.BasicApi;

public class GooglePlayMenu : Wellezo.Casino.Unity.Behavior
{
	[RequireField]
	[SerializeField]
	private GameObject settingsButton;

	[SerializeField]
	[RequireField]
	private GameObject signInButton;

	private void Awake()
	{
		UpdateButtonStates();
	}

	private void OnEnable()
	{
		// Removing before adding keeps a single subscription if OnEnable runs more than once.
		Singleton<GooglePlayUser>.instance.OnAuthStatusChanged -= UpdateButtonStates;
		Singleton<GooglePlayUser>.instance.OnAuthStatusChanged += UpdateButtonStates;
	}

	private void OnDisable()
	{
		Singleton<GooglePlayUser>.instance.OnAuthStatusChanged -= UpdateButtonStates;
	}

	/// <summary>
	/// Checks once per frame until IsLoggedIn turns false, so the logout is tracked only after the
	/// state has actually changed.
	/// </summary>
	private IEnumerator WaitForLogoutResponse()
	{
		while (Singleton<GooglePlayUser>.instance.IsLoggedIn)
		{
			yield return null;
		}

		Singleton<GooglePlayUser>.instance.TrackAuthAttempt("settings", "log_out");
		UpdateButtonStates();
	}


	private void CheckAuthStatus(UIStatus status)
	{
		StartCoroutine(WaitForLogoutResponse());
	}

	private void UpdateButtonStates()
	{
		SetButtonsActiveState(false, false);
		if (Singleton<GooglePlayUser>.instance.IsLoggedIn)
		{
			SetButtonsActiveState(true, false);
		}
		else
		{
			SetButtonsActiveState(false, true);
		}
	}

	private void SetButtonsActiveState(bool settingsActive, bool signInActive)
	{
		settingsButton.SetActive(settingsActive);
		signInButton.SetActive(signInActive);
	}

	public void LogIn()
	{
		Singleton<GooglePlayUser>.instance.NonSilentLogIn();
	}

	public void ShowAchievements()
	{
		Singleton<GooglePlayUser>.instance.ShowAchievementsWindow(CheckAuthStatus);
	}
}
