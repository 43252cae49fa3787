/*
 * Builds one PayLine object for each pay-line model in the slot machine model, and rebuilds them
 * whenever the model reports new pay lines. The prefab is fetched through the asset manager the
 * first time and then cached, so the first build finishes in the load callback while later builds
 * run at once. Each clone gets the shared node positions, its model, the grid size and a color,
 * and PayLinesInitialized then hands the finished list to listeners. The model's spin-start event
 * is relayed as StopPayLineAnimations.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class PayLineGenerator : SlotsBehavior
	{
		public delegate void PayLinesInitializedHandler(List<PayLine> payLines);
		/// <summary>
		/// Starts with an empty handler so raising it needs no null check.
		/// </summary>
		public event PayLinesInitializedHandler PayLinesInitialized = payLines => {};
		public delegate void AnimationStoppingHandler();
		public event AnimationStoppingHandler StopPayLineAnimations;

		public List<PayLine> payLines { get; private set; }

		/// <summary>
		/// Copied into each line's numColumns.
		/// </summary>
		public int payLineReels = 3;
		/// <summary>
		/// Copied into each line's numRows.
		/// </summary>
		public int payLineRows = 3;
		public PayLineNodePositionCollection nodePositions;
		public string payLinePrefabName;
		/// <summary>
		/// Indexed by pay line number modulo the array length.
		/// </summary>
		public Color[] colors;
		[HideInInspector]
		public int numberOfColors;

		private GameObject payLinePrefab;

		/// <summary>
		/// Kept so the asynchronous load callback knows which models to build.
		/// </summary>
		private List<PayLineModel> payLineModels;

		#region Monobehavior Lifecycle

		public override void Start()
		{
			base.Start();

			// Created before any Initialize call, because Initialize needs it to destroy and clear
			// old lines.
			payLines = new List<PayLine>();
			
			var model = stateMachine.slotMachineModel;
			model.PayLinesChanged += OnPayLinesChanged;
			model.SpinStartingEvent += OnAnimationStoppingAction;

			// The model may already hold pay lines before this component subscribes; building them
			// here covers that case.
			if (model.payLines != null)
			{
				Initialize(model.payLines);
			}
		}

		public void OnDestroy()
		{
			var model = stateMachine.slotMachineModel;
			model.PayLinesChanged -= OnPayLinesChanged;
			model.SpinStartingEvent -= OnAnimationStoppingAction;
			// Drops any pending prefab-load callback for this object.
			if (BehaviorSingleton<AssetManager>.IsInstanceValid()) { AssetManager.instance.RemoveRequestHandlersForObject(gameObject); }
		}

		private void OnPayLinesChanged(List<PayLineModel> oldPayLines, List<PayLineModel> newPayLines)
		{
			Initialize(newPayLines);
		}

		private void OnAnimationStoppingAction()
		{
			if (StopPayLineAnimations != null)
			{
				StopPayLineAnimations();
			}
		}

		#endregion

		#region Pay Line Generation

		public void Initialize(List<PayLineModel> payLineModels)
		{
			this.payLineModels = payLineModels;

			// Unity defers Destroy to the end of the frame, while the list is emptied at once so
			// callers only see the new lines.
			foreach (var payLine in payLines)
			{
				Destroy(payLine.gameObject);
			}
			payLines.Clear();

			// On the first build the load is asynchronous, and AddPayLines runs later in
			// OnPayLinesLoaded.
			if (payLinePrefab == null)
			{
				Singleton<Log>.instance.Channel("SlotsDebug", "Loading payline prefab=" + payLinePrefabName);
				AssetManager.instance.Load<GameObject>(gameObject, payLinePrefabName, OnPayLinesLoaded);
			}
			else
			{
				AddPayLines(payLinePrefab);
			}
		}

		private void OnPayLinesLoaded(string name, Object asset)
		{
			Singleton<Log>.instance.Channel("SlotsDebug", "Loaded payline prefab=" + payLinePrefabName);
			payLinePrefab = (GameObject)asset;
			AddPayLines(payLinePrefab);
		}

		private void AddPayLines(GameObject prefab)
		{
			for (var i = 0;i < payLineModels.Count; ++i)
			{
				Singleton<Log>.instance.Channel("SlotsDebug", "Adding payline index=" + i);
				var lineObject = AddPayLine(payLineModels[i]);
				lineObject.SendMessage("SetColor", colors[i % colors.Length], SendMessageOptions.DontRequireReceiver);
			}
			// Fires once per build, after all lines are added, with the whole list.
			PayLinesInitialized(payLines);
		}

		GameObject AddPayLine(PayLineModel model)
		{
			var go = (GameObject)Instantiate(payLinePrefab);
			if (go == null)
			{
				return null;
			}

			// Every animation on the clone shares this generator's node positions.
			foreach (var animation in go.GetComponents<PayLineAnimation>())
			{
				animation.nodePositions = nodePositions;
			}

			var payLine = go.GetComponent<PayLine>();
			payLine.model = model;
			payLine.numRows = payLineRows;
			payLine.numColumns = payLineReels;

			payLines.Add(payLine);

			go.SetParentKeepLocalTransformation(transform);
			return go;
		}
		#endregion
	}
}
