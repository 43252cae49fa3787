namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

/// <summary>
/// Collects the UIWidgets under one top-level object and remembers each widget's colour at
/// collection time, so every fade is worked out from that colour and repeated fades don't compound.
/// </summary>
[Serializable]
public class FadeableWidgetGroup
{
	[UnityEngine.SerializeField] private UnityEngine.GameObject topLevelWidget;
	[UnityEngine.SerializeField] private UnityEngine.GameObject[] directChildrenToExclude;

	private List<FadeableWidget> fadeableWidgets;

	public void SetupWidgets()
	{
		if (this.fadeableWidgets != null)
		{
			// Prevent being calling multiple times, this is technically cheaper than UIWidgets
			// inheriting from some sort of interface with a property this class can use since it's not
			// garbage but I'd rather keep code cleaner and not be as heavily influenced since this
			// isn't a supremely performance intensive call.
			return;
		}

		// The list is created before the null check, so a missing top-level widget still counts as
		// set up. The error is logged once, and later fades loop over an empty list.
		this.fadeableWidgets = new List<FadeableWidget>();

		if (this.topLevelWidget == null)
		{
			Log.instance.Error("FadeableWidgetGroup has no top level widget to collect children for");
			return;
		}

		// On the top level, only its own widgets are taken; its subtrees are gathered per direct
		// child below, so an exclusion drops a whole subtree.
		AddWidgetsFromArray(this.topLevelWidget.GetComponents<UIWidget>());

		Transform topLevelTransform = this.topLevelWidget.transform;
		for (int i = 0, length = topLevelTransform.childCount; i < length; i++)
		{
			GameObject currentChild = topLevelTransform.GetChild(i).gameObject;
			// directChildrenToExclude must not be null, because Array.Exists throws on a null
			// array.
			bool shouldAdd = !Array.Exists(this.directChildrenToExclude, gameObject => gameObject == currentChild);

			if (shouldAdd)
			{
				// that weird 'true' on the end includes inactive so that objects such as the player chiclet and insurance chiclet
				// that are loaded via FeatureDependentPrefabLoader don't stop fading when they are disabled.
				AddWidgetsFromArray(currentChild.GetComponentsInChildren<UIWidget>(true));
			}
		}

		if (this.fadeableWidgets.Count == 0)
		{
			Log.instance.Warning("There are no widgets on the fadeable group");
		}
	}

	public void FadeWidgets(float fadeAmount, bool isAdditive = false)
	{
		// Setup happens lazily on the first fade if nobody called it earlier; later calls return
		// at once.
		SetupWidgets();

		for (int i = 0, length = this.fadeableWidgets.Count; i < length; i++)
		{
			UIWidget widget = this.fadeableWidgets[i].widget;
			Color originalColor = this.fadeableWidgets[i].originalColor;
			if (isAdditive)
			{
				CasinoUtility.AdditiveFade(widget, originalColor, fadeAmount);
			}
			else
			{
				CasinoUtility.RelativeFade(widget, originalColor, fadeAmount);
			}
		}
	}

	private void AddWidgetsFromArray(UIWidget[] widgets)
	{
		for (int i = 0, length = widgets.Length; i < length; i++)
		{
			UIWidget currentWidget = widgets[i];
			if (currentWidget == null)
			{
				Log.instance.Warning("FadeableWidget's child widget is null at index={0}", i);
				continue;
			}

			this.fadeableWidgets.Add(new FadeableWidget(currentWidget));
		}
	}

	private struct FadeableWidget
	{
		public readonly UIWidget widget;
		public readonly Color originalColor;

		public FadeableWidget(UIWidget widget)
		{
			this.widget = widget;
			// The colour is captured once, so a colour set on the widget after setup is replaced
			// by fades based on this value.
			this.originalColor = this.widget.color;
		}
	}
}
}
