/*
 * Arguments for a displayed popup; they carry no data, so one shared EmptyInstance serves every
 * caller.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.UI.Popups
{
  public class PopupDisplayedEventArgs : EventArgs
  {
    public static PopupDisplayedEventArgs EmptyInstance = new PopupDisplayedEventArgs();
  }
}
