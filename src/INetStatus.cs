/*
 * Declares an online-status query plus a connection check that delivers its bool result to a
 * callback.
 */
using UnityEngine;
using System;

public interface INetStatus
{
	bool IsOnline();

	void CheckInternetConnection(Action<bool> callback);
}
