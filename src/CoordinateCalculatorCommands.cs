/*
 * Builds a chain of links that decides whether a scene object is reported, what screen-space
 * corners it has and what metadata describes it. Each link holds the shared CoordinatesCalculator
 * context and an optional next link, and the three wrapper methods walk the chain from the head.
 * Validity passes at the first link that accepts, but gate links either reject outright or leave
 * the decision to their next link. Corners come from the first link that returns a non-empty
 * array, and metadata is gathered from every link, deepest first. Type links each own one bit of a
 * filter mask, handed out lazily by a static counter and tested against the context's filter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Wellezo.Poker;
using Wellezo.Poker.UI;
using Wellezo.Poker.Unity.Table.PlayerChiclet;

public abstract class ICoordenateCalculatorCommand
{
	/// <summary>
	/// Following link; null ends the chain, and the base wrappers then stop with false or null.
	/// </summary>
	protected ICoordenateCalculatorCommand next;
	protected CoordinatesCalculator context;

	public ICoordenateCalculatorCommand(CoordinatesCalculator context) : this(context, null) { }

	public ICoordenateCalculatorCommand(CoordinatesCalculator context, ICoordenateCalculatorCommand next)
	{
		this.context = context;
		this.next = next;
	}

	/// <summary>
	/// Shared by every subclass: each call hands out the next single bit (1, 2, 4 and so on). The
	/// SHOW_ properties call it on first read, so a type's bit depends on which property the
	/// process reads first.
	/// </summary>
	static int filterIndex = 0;
	protected static int GenerateFilterValue()
	{
		int result = 1 << filterIndex;
		filterIndex++;
		return result;
	}

	/// <summary>
	/// Read live from the context, so one assignment to context.filter changes what every link
	/// accepts.
	/// </summary>
	protected int filter { get { return context.filter; } }

	protected Vector3 CorrectPosition(Vector3 pos)
	{
		return context.CorrectPosition(pos);
	}

	protected Vector3[] CalculateFromBoundsAndPosition(Vector3 pos, Bounds bounds)
	{
		return context.CalculateFromBoundsAndPosition(pos, bounds);
	}

	protected abstract Vector3[] CalculateCorners(GameObject go);

	public abstract string GetCalculatorName();
	public abstract int GetFilterValue();

	protected virtual bool IsValidObject(GameObject go)
	{
		// Passes when the context filter shares a bit with this link's value. With filter 0b0110,
		// a link owning 0b0010 passes and one owning 0b0001 fails.
		return ((filter & GetFilterValue()) != 0);
	}

	protected virtual void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{

	}

	/// <summary>
	/// Acts as an OR down the chain: true at the first link that accepts, and false only when every
	/// remaining link rejects. Gate links override this so that they act as an AND instead.
	/// </summary>
	public virtual bool IsValidObjectWrapper(GameObject go)
	{
		//Check if is still active in this filter
		if (IsValidObject(go))
			return true;

		if (next == null)
			return false;

		return next.IsValidObjectWrapper(go);
	}

	/// <summary>
	/// The next link writes first and this one writes after it, so when two links set the same key,
	/// the one nearer the head wins. Each AddMetadata override re-checks its own validity before
	/// writing.
	/// </summary>
	public virtual void AddMetadataWrapper(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (next != null)
			next.AddMetadataWrapper(go, metadataHolder);

		AddMetadata(go, metadataHolder);
	}

	/// <summary>
	/// The first link to return a non-empty array wins. Links that return null, such as the gate
	/// links, only pass the request on.
	/// </summary>
	public virtual Vector3[] CalculateCornersWrapper(GameObject go)
	{
		Vector3[] corners = CalculateCorners(go);
		if(corners != null && corners.Length > 0)
			return corners;

		if (next == null)
			return null;

		return next.CalculateCornersWrapper(go);
	}

	/// <summary>
	/// Yields this link and then every later link in order, and each level also yields one trailing
	/// null. A chain A -&gt; B therefore gives A, B, null, null.
	/// </summary>
	public IEnumerable<ICoordenateCalculatorCommand> chain
	{
		get
		{
			yield return this;
			if (next != null)
				foreach (var link in next.chain)
					yield return link;
			yield return null;
		}
	}
}

/// <summary>
/// Gate link that rejects objects inactive in the hierarchy whatever the filter, and otherwise
/// leaves the decision to next.
/// </summary>
public class ActiveInHierarchyFilter : ICoordenateCalculatorCommand
{
	public ActiveInHierarchyFilter(CoordinatesCalculator context) : base(context) { }
	public ActiveInHierarchyFilter(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	public override string GetCalculatorName() { return null; }

	/// <summary>
	/// SHOW_ALL has the low 24 bits set, so the inherited bit test accepts any filter with one of
	/// those bits on.
	/// </summary>
	public override int GetFilterValue() { return CoordinatesCalculator.SHOW_ALL; }

	protected override bool IsValidObject(GameObject go)
	{
		return go.activeInHierarchy;
	}

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		// Contributes no corners, so CalculateCornersWrapper moves on to next.
		return null;
	}

	public override bool IsValidObjectWrapper(GameObject go)
	{
		//Check if is still active in this filter
		if (!IsValidObject(go))
			return false;

		// Unlike the base wrapper, this has no null check before next, so this link needs a
		// following link.
		return next.IsValidObjectWrapper(go);
	}
}

/// <summary>
/// Type link for objects with a BoxCollider, reporting "BOX" as its name.
/// </summary>
public class BoxColliderCoordinateCalculator : ICoordenateCalculatorCommand
{
	public BoxColliderCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public BoxColliderCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	/// <summary>
	/// -1 means no bit has been assigned yet; the getter below fills it with a fresh bit on first
	/// read.
	/// </summary>
	static int SHOW_BOX_COLLIDER_FILTER = -1;
	static string CALCULATOR_NAME = "BOX";
	public static int SHOW_BOX_COLLIDER { get { if (SHOW_BOX_COLLIDER_FILTER < 0) SHOW_BOX_COLLIDER_FILTER = GenerateFilterValue(); return SHOW_BOX_COLLIDER_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_BOX_COLLIDER; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		BoxCollider box = go.GetComponent<BoxCollider>();
		return (box != null);
	}

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		// Only the filter bit is tested here; the collider check follows.
		if (!base.IsValidObject(go)) return null;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) return null;

		//Get the collider position in screen coordinates
		Vector3 pos = box.center;
		// The collider center is local, so it is moved into world space. box.bounds is already
		// world-space, so together they give a world center and size for the corner projection.
		pos = go.transform.TransformPoint(pos);

		Bounds bounds = box.bounds;

		return CalculateFromBoundsAndPosition(pos, bounds);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		// Uses the overridden check, so Type is set only when the BOX bit is on and a BoxCollider
		// exists.
		if (!IsValidObject(go)) return;

		metadataHolder["Type"] = "BoxCollider";
	}
}

/// <summary>
/// Gate link that rejects objects whose projected corners all lie outside the camera's pixel
/// rectangle.
/// </summary>
public class GeometryFilterCoordinateCalculator : ICoordenateCalculatorCommand
{
	public GeometryFilterCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public GeometryFilterCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	public override string GetCalculatorName() { return null; }

	public override int GetFilterValue() { return CoordinatesCalculator.SHOW_ALL; }

	protected override bool IsValidObject(GameObject go)
	{
		// Corners come from the whole chain through the context, starting at the head, not only
		// from links after this one.
		Vector3[] corners = context.GetCorners(go);

		if (corners == null) return false;
		if (corners.Length == 0) return false;

		int foraTela = 0;
		foreach (var vertex in corners)
		{
			// Counts corners outside [0, width] x [0, height], with edges counted as inside. With
			// width 1920, a corner at x = 1920 is in and one at x = 1921 is out.
			if (vertex.x > context.width || vertex.x < 0 || vertex.y > context.height || vertex.y < 0) foraTela++;
		}

		//This is the only case invalid
		return foraTela < corners.Length;
	}

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		return null;
	}

	/// <summary>
	/// When the filter has none of the low 24 bits set, the screen test is skipped and the decision
	/// goes straight to next. That dereference has no null check, so this link needs a next.
	/// </summary>
	public override bool IsValidObjectWrapper(GameObject go)
	{
		//Check if is still active in this filter
		if (!base.IsValidObject(go))
			return next.IsValidObjectWrapper(go);

		if (!IsValidObject(go)) return false;
		// Even on-screen objects are rejected when no link follows, since this link never accepts
		// on its own.
		if (next == null) return false;

		return next.IsValidObjectWrapper(go);
	}
}

/// <summary>
/// Type link for objects with a MeshFilter; it adds no metadata.
/// </summary>
public class MeshCoordinateCalculator : ICoordenateCalculatorCommand
{
	public MeshCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public MeshCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_MESH_FILTER = -1;
	static string CALCULATOR_NAME = "MESH";
	public static int SHOW_MESH { get { if (SHOW_MESH_FILTER < 0) SHOW_MESH_FILTER = GenerateFilterValue(); return SHOW_MESH_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_MESH; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		return (meshFilter != null);
	}

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		if (!base.IsValidObject(go)) return null;
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		if (meshFilter == null) return null;
		Mesh mesh = meshFilter.mesh;
		if (mesh == null) return null;

		//Get the position in screen coordinates
		Vector3 pos = go.transform.position;

		// The box is centered on the transform position and sized from the bounds stored on the
		// mesh itself.
		Bounds bounds = mesh.bounds;

		return CalculateFromBoundsAndPosition(pos, bounds);
	}
}

/// <summary>
/// Type link for objects with an NGUI UIWidget, and the base of the label, toggle, slider and
/// sprite links.
/// </summary>
public class NGUICoordinateCalculator : ICoordenateCalculatorCommand
{
	public NGUICoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public NGUICoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_NGUI_FILTER = -1;
	static string CALCULATOR_NAME = "NGUI";
	public static int SHOW_NGUI { get { if (SHOW_NGUI_FILTER < 0) SHOW_NGUI_FILTER = GenerateFilterValue(); return SHOW_NGUI_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_NGUI; }

	/// <summary>
	/// Tests the NGUI bit itself rather than the concrete link's bit, so subclasses can be switched
	/// on by either bit.
	/// </summary>
	protected bool IsValidNGUIFilter()
	{
		return ((filter & SHOW_NGUI) != 0);
	}

	protected override bool IsValidObject(GameObject go)
	{
		// Rejects only when both bits are clear. A UILabel link with only the NGUI bit on still
		// passes here, so turning on NGUI also opens label, toggle, slider and sprite validity.
		if (!base.IsValidObject(go)
			&& !IsValidNGUIFilter())
			return false;

		UIWidget widget = go.GetComponent<UIWidget>();
		return (widget != null);
	}

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		// GetFilterValue is virtual, so only the concrete link's own bit counts here. A label link
		// gives corners only with its UILABEL bit set, and does so for any UIWidget, not just
		// labels.
		if (!base.IsValidObject(go)) return null;

		UIWidget widget = go.GetComponent<UIWidget>();

		if (widget == null) return null;

		// Each world corner is projected to screen pixels in place.
		Vector3[] corners = widget.worldCorners;
		for (int i = 0; i < corners.Length; i++)
			corners[i] = CorrectPosition(corners[i]);

		return corners;
	}
}

/// <summary>
/// Metadata-only link: it gives no corners and is valid for any object with a CardSprite when the
/// filter has a low-24 bit set.
/// </summary>
public class PokerCardsValues : ICoordenateCalculatorCommand
{
	public PokerCardsValues(CoordinatesCalculator context) : base(context) { }
	public PokerCardsValues(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	public override string GetCalculatorName() { return null; }

	public override int GetFilterValue() { return CoordinatesCalculator.SHOW_ALL; }

	protected override Vector3[] CalculateCorners(GameObject go) { return null; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		var card = go.GetComponent<CardSprite>();
		return (card != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		// Both children must exist at these paths under the card and carry a UISprite; otherwise
		// nothing is written.
		Transform rankTransform = go.transform.Find("Card Front/Front Rank");
		Transform suitTransform = go.transform.Find("Card Front/Front Suit");
		if (rankTransform == null || suitTransform == null)
			return;

		UISprite rank = rankTransform.GetComponent<UISprite>();
		UISprite suit = suitTransform.GetComponent<UISprite>();
		if (rank == null || suit == null)
			return;

		// Value is the two sprite names joined by a comma: rank sprite "a" and suit sprite "b"
		// give "a,b".
		string result = String.Format("{0},{1}", rank.spriteName, suit.spriteName);

		metadataHolder["Value"] = result;
		metadataHolder["Type"] = "CardSprite";
	}
}

/// <summary>
/// Gate link that blocks every object while a loading screen or an FTUE blocker is up.
/// </summary>
public class PokerLoadingScreenBlocker : ICoordenateCalculatorCommand
{
	//Used to make sure that the lobby isn't blocked
	Stopwatch loadingScreenSoptWatch = new Stopwatch();
	/// <summary>
	/// Milliseconds to keep rejecting after the loading screen was first seen.
	/// </summary>
	const int screenCooldown = 5000;

	public PokerLoadingScreenBlocker(CoordinatesCalculator context) : base(context) { }
	public PokerLoadingScreenBlocker(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	public override string GetCalculatorName() { return null; }

	public override int GetFilterValue() { return CoordinatesCalculator.SHOW_ALL; }

	protected override bool IsValidObject(GameObject go)
	{
		var loadingScreen = GameObject.Find("LoadingScreen");
		// Ignores both the object and the filter, so the answer is the same for every object in a
		// frame. Start on a running Stopwatch keeps it counting, so elapsed time runs from the
		// first call that saw the screen.
		if (loadingScreen !=  null && loadingScreen.activeInHierarchy)
		{
			//We start the timer in here to make sure that the next execution, the stop watch will be stopped.
			loadingScreenSoptWatch.Start();
			return false;
		}
		else if (loadingScreenSoptWatch.IsRunning) //The script call between LoadingScreen openned to close renders the null.
		{
			//Don't block the lobby for too long...
			if (loadingScreenSoptWatch.ElapsedMilliseconds < screenCooldown)
				return false;
			else
			{
				// Reset clears the elapsed time so the next loading screen starts a fresh count.
				// If the screen stayed up longer than 5000 ms, objects pass as soon as it closes.
				loadingScreenSoptWatch.Stop();
				loadingScreenSoptWatch.Reset();
			}
		}

		//Lobby workaround
		var lobbyScreen = GameObject.Find("LobbyScreen") != null;

		//Some times the FTUE blocker isn't closed propperly, we give this behaviour priority for evrything else
		var ftueScreen = GameObject.Find("Full Screen FTUE Blocker(Clone)");
		// The FTUE blocker rejects everything only when no LobbyScreen object is found.
		if (ftueScreen != null && ftueScreen.activeInHierarchy && !lobbyScreen)
		{
			return false;
		}

		return true;
	}

	bool IsNextValidObject(GameObject go)
	{
		if (next == null)
			return false;

		return next.IsValidObjectWrapper(go);
	}

	/// <summary>
	/// AND gate: this link's scene check runs first, then next decides, and with no next the result
	/// is false.
	/// </summary>
	public override bool IsValidObjectWrapper(GameObject go)
	{
		if (IsValidObject(go))
		{
			return IsNextValidObject(go);
		}

		return false;
	}

	protected override Vector3[] CalculateCorners(GameObject go) { return null; }

}

/// <summary>
/// Metadata-only link for objects carrying a CountdownTimer.
/// </summary>
public class PokerTableTime : ICoordenateCalculatorCommand
{
	public PokerTableTime(CoordinatesCalculator context) : base(context) { }
	public PokerTableTime(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	public override string GetCalculatorName() { return null; }

	public override int GetFilterValue() { return CoordinatesCalculator.SHOW_ALL; }

	protected override Vector3[] CalculateCorners(GameObject go) { return null; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		var card = go.GetComponent<CountdownTimer>();
		return (card != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		// Value is the table's per-turn time limit from the cached table feature, not the timer's
		// state. A missing feature, table or config leaves the dictionary untouched.
		Wellezo.Poker.Table.PokerTableFeature tableFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<Wellezo.Poker.Table.PokerTableFeature>("PokerTableFeature");
		if (tableFeature == null || tableFeature.table == null || tableFeature.table.config == null) return;
		metadataHolder["Value"] = tableFeature.table.config.timeLimitPerTurn;
		metadataHolder["Type"] = "CountdownTimer";
	}
}

/// <summary>
/// Valid only when the NGUI test passes (own or NGUI bit, plus a UIWidget) and a UILabel is
/// present.
/// </summary>
public class UILabelCoordinateCalculator : NGUICoordinateCalculator
{
	public UILabelCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public UILabelCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_UILABEL_FILTER = -1;
	static string CALCULATOR_NAME = "UILABEL";
	public static int SHOW_UILABEL { get { if (SHOW_UILABEL_FILTER < 0) SHOW_UILABEL_FILTER = GenerateFilterValue(); return SHOW_UILABEL_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_UILABEL; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		var label = go.GetComponent<UILabel>();
		return (label != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		var label = go.GetComponent<UILabel>();

		// Value is the label's displayed text.
		metadataHolder["Value"] = label.text.ToString();
		metadataHolder["Type"] = "UILabel";
	}
}

public class UIToggleCoordinateCalculator : NGUICoordinateCalculator
{
	public UIToggleCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public UIToggleCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_UITOGGLE_FILTER = -1;
	static string CALCULATOR_NAME = "UITOGGLE";
	public static int SHOW_UITOGGLE { get { if (SHOW_UITOGGLE_FILTER < 0) SHOW_UITOGGLE_FILTER = GenerateFilterValue(); return SHOW_UITOGGLE_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_UITOGGLE; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		var toggle = go.GetComponent<UIToggle>();
		return (toggle != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		var toggle = go.GetComponent<UIToggle>();
		// Stored without ToString, unlike the label and slider values.
		metadataHolder["Value"] = toggle.value;
		metadataHolder["Type"] = "UIToggle";
	}
}

public class UISliderCoordinateCalculator : NGUICoordinateCalculator
{
	public UISliderCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public UISliderCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_UISLIDER_FILTER = -1;
	static string CALCULATOR_NAME = "UISLIDER";
	public static int SHOW_UISLIDER { get { if (SHOW_UISLIDER_FILTER < 0) SHOW_UISLIDER_FILTER = GenerateFilterValue(); return SHOW_UISLIDER_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_UISLIDER; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		UISlider slider = go.GetComponent<UISlider>();
		return (slider != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		UISlider slider = go.GetComponent<UISlider>();
		// Slider position as text.
		metadataHolder["Value"] = slider.value.ToString();
		metadataHolder["Type"] = "UISlider";
	}
}

public class UISpriteCoordinateCalculator : NGUICoordinateCalculator
{
	public UISpriteCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public UISpriteCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_UISPRITE_FILTER = -1;
	static string CALCULATOR_NAME = "UISPRITE";
	public static int SHOW_UISPRITE { get { if (SHOW_UISPRITE_FILTER < 0) SHOW_UISPRITE_FILTER = GenerateFilterValue(); return SHOW_UISPRITE_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_UISPRITE; }

	protected override bool IsValidObject(GameObject go)
	{
		if (!base.IsValidObject(go)) return false;

		UISprite sprite = go.GetComponent<UISprite>();
		return (sprite != null);
	}

	protected override void AddMetadata(GameObject go, Dictionary<string, object> metadataHolder)
	{
		if (!IsValidObject(go)) return;

		UISprite sprite = go.GetComponent<UISprite>();
		// Value is the sprite's color as text, not its sprite name.
		metadataHolder["Value"] = sprite.color.ToString();
		metadataHolder["Type"] = "UISprite";
	}
}

/// <summary>
/// Gives any object a zero-size box at its screen position. Only the NODE bit is needed, not any
/// component.
/// </summary>
public class NodeCoordinateCalculator : ICoordenateCalculatorCommand
{
	public NodeCoordinateCalculator(CoordinatesCalculator context) : base(context) { }
	public NodeCoordinateCalculator(CoordinatesCalculator context, ICoordenateCalculatorCommand next) : base(context, next) { }

	static int SHOW_NON_GRAPHICAL_FILTER = -1;
	static string CALCULATOR_NAME = "NODE";
	public static int SHOW_NON_GRAPHICAL { get { if (SHOW_NON_GRAPHICAL_FILTER < 0) SHOW_NON_GRAPHICAL_FILTER = GenerateFilterValue(); return SHOW_NON_GRAPHICAL_FILTER; } }

	public override string GetCalculatorName() { return CALCULATOR_NAME; }

	public override int GetFilterValue() { return SHOW_NON_GRAPHICAL; }

	protected override Vector3[] CalculateCorners(GameObject go)
	{
		if (!base.IsValidObject(go)) return null;

		Vector3 pos = CorrectPosition(go.transform.position);
		// Four identical corners, so GetCenterAndDimensions yields size zero with the center at
		// this point.
		Vector3[] corners = new Vector3[] { pos, pos, pos, pos };

		return corners;
	}
}
