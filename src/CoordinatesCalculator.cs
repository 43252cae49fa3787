/*
 * Turns scene objects into screen-space boxes by running a chain of command links and projecting
 * world points through the active camera. The chain is set from outside through the chain property
 * and decides validity, metadata and corners. Its links call back into CorrectPosition and
 * CalculateFromBoundsAndPosition and read filter, width and height. Center and size come from the
 * min and max of the corner array along x and y. Queries that need the chain return null, false or
 * SHOW_NONE when none is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoordinatesCalculator
{

    protected ICoordenateCalculatorCommand chainOfCommand;
    /// <summary>
    /// Sign multipliers applied to half the bounds size; they pick the four x/y corners and leave z
    /// at the center.
    /// </summary>
    public static readonly Vector3 TOP_LEFT    = new Vector3(-1, -1, 0);
	public static readonly Vector3 TOP_RIGHT   = new Vector3( 1, -1, 0);
	public static readonly Vector3 BOTTOM_LEFT = new Vector3(-1,  1, 0);
	public static readonly Vector3 BOTTOM_RIGHT= new Vector3( 1,  1, 0);
    /// <summary>
    /// True by default: y is flipped so that 0 is the top row of the camera's pixel area.
    /// </summary>
    private bool screenInverted = true;
    public bool isScreenInverted
    {
        get { return screenInverted; }
        set { screenInverted = value; }
    }

    public const int SHOW_NONE = 0;
    /// <summary>
    /// Covers the low 24 bits; the lazily assigned type bits fall inside it while fewer than 25
    /// have been handed out.
    /// </summary>
    public const int SHOW_ALL = 0x00FFFFFF;

    private int currentFilter = SHOW_ALL;

    public int filter
    {
        get { return currentFilter; }
        // Negative values clamp to SHOW_NONE, where no bit test can pass.
        set { currentFilter = (value < SHOW_NONE) ? SHOW_NONE : value; }
    }

    public Camera camera {
        get {
            //If we have a main camera in the scene use that
            Camera main = Camera.main;
            if (main != null)
                return main;
            //if not check to see if we have a 'current' camera (last camera to render)
            main = Camera.current;
            if (main != null)
                return main;
            //lastly go through every camera and return the first one that isn't null
            Camera[] cams = Camera.allCameras;
            foreach (Camera c in cams) {
                if (c != null)
                    return c;
            }
            return null;
        }
    }

    public int width 
    {   get {
            return (int) GetScreenDimensions().x;
        }
    }

    public int height
    {   get {
            return (int) GetScreenDimensions().y;
        }
    }

    public ICoordenateCalculatorCommand chain
    { 
        get {
            return chainOfCommand;
        }
        set {
            chainOfCommand = value;
        }
    }

    /// <summary>
    /// Pixel size of the camera in use, or of the whole screen when there is no camera. width and
    /// height truncate these values to int.
    /// </summary>
    public Vector3 GetScreenDimensions()
    {
        Camera cam = camera;
        Vector3 dimensions = new Vector3(Screen.width, Screen.height, 0f);

        if(cam != null)
        {
            dimensions.x = Mathf.RoundToInt(camera.pixelWidth);
            dimensions.y = Mathf.RoundToInt(camera.pixelHeight);
        }
        return dimensions;
    }

    protected bool EvaluateChainOfCommand()
    {
        return chainOfCommand != null;
    }

    /// <summary>
    /// Returns the bit of the first link whose name matches, or SHOW_NONE when no chain is set or
    /// nothing matches.
    /// </summary>
    public int GetFilterValue(string calculatorName)
    {
        if (EvaluateChainOfCommand()) {
            foreach (ICoordenateCalculatorCommand c in chainOfCommand.chain) {
                if (c.GetCalculatorName().Equals(calculatorName)) {
                    return c.GetFilterValue();
                }
            }
        }
        return SHOW_NONE;
    }

    public void GenerateObjectMetadata(GameObject go, Dictionary<string, object> metadataHolder)
    {
        // Metadata is collected only for objects the chain accepts, and then from every link.
        if (EvaluateChainOfCommand() && chainOfCommand.IsValidObjectWrapper(go))
        {
            chainOfCommand.AddMetadataWrapper(go, metadataHolder);
        }
    }

    public Vector3[] GetCorners(GameObject go)
    {
        if (!EvaluateChainOfCommand()) {
            return null;
        }
        Vector3[] corners = chainOfCommand.CalculateCornersWrapper(go);
        if (corners != null && corners.Length > 0)
        {
            return corners;
        }
        return null;
    }

    public bool IsValidObject(GameObject go)
    {
        return EvaluateChainOfCommand() && chainOfCommand.IsValidObjectWrapper(go);
    }

    /// <summary>
    /// Returns the point unchanged; both the center and the size pass through it.
    /// </summary>
    public Vector3 RunCorrectionTable(Vector3 point)
    {
        return point;
    }

    public Vector3 CorrectPosition(Vector3 pos)
    {
        Camera cam = camera;
        // WorldToScreenPoint puts depth in z, and scaling by (1,1,0) drops it. With height 1080,
        // screen y 1000 becomes 80 when inverted.
        Vector3 correctedPos = Vector3.Scale(cam.WorldToScreenPoint(pos), Vector3.one - Vector3.forward);
        if(isScreenInverted)
        {
            correctedPos.y = height - correctedPos.y;
        }
        return correctedPos;
    }

	public Vector3[] CalculateFromBoundsAndPosition(Vector3 pos, Bounds bounds)
	{
	    // The bounds give only the size, while pos gives the center. For size (2,4,6) and pos
	    // (10,0,0), the world corners are (9,-2,0), (11,-2,0), (11,2,0) and (9,2,0) before
	    // projection; the z size is ignored.
	    Vector3 extents = (bounds.max - bounds.min);
	    Vector3 partialExtent = extents*.5f;
        Vector3[] positions = new Vector3[] {
			CorrectPosition(pos + Vector3.Scale(partialExtent, TOP_LEFT)),
			CorrectPosition(pos + Vector3.Scale(partialExtent, TOP_RIGHT)),
			CorrectPosition(pos + Vector3.Scale(partialExtent, BOTTOM_RIGHT)),
            CorrectPosition(pos + Vector3.Scale(partialExtent, BOTTOM_LEFT))};
	    return positions;
	}

    public bool GetCenterAndDimensions(GameObject go, out Vector3 center, out Vector3 dimensions)
    {
        center = Vector3.zero;
        dimensions = Vector3.zero;

        // With no corners, the center falls back to the transform's screen position, dimensions
        // stay zero and the method returns false.
        Vector3[] corners = GetCorners(go);
        if (corners == null || corners.Length == 0)
        {
            center = CorrectPosition(go.transform.position);
            return false;
        }
        // Both extremes start at the first corner. Corners (100,50), (300,50), (300,150),
        // (100,150) give size (200,100) and center (200,100).
        Vector3 topLeft = corners[0];
        Vector3 bottomRight = corners[0];

        foreach(Vector3 corner in corners)
        {
            if(corner.x > bottomRight.x)
            {
                bottomRight.x = corner.x;
            }
            else if(corner.x < topLeft.x)
            {
                topLeft.x = corner.x;
            }

            if(corner.y> bottomRight.y)
            {
                bottomRight.y = corner.y;
            }
            else if(corner.y < topLeft.y)
            {
                topLeft.y = corner.y;
            }
        }
        dimensions.x = bottomRight.x - topLeft.x;
        dimensions.y = bottomRight.y - topLeft.y;

        center = topLeft + dimensions*0.5f;
        center = RunCorrectionTable(center);
        dimensions = RunCorrectionTable(dimensions);
        return true;
    }

    /// <summary>
    /// Ignores the result flag, so this is zero when no corners are found.
    /// </summary>
    public Vector3 GetDimensions(GameObject go)
    {
        Vector3 center, dimensions;
        GetCenterAndDimensions(go, out center, out dimensions);
        return dimensions;
    }

    /// <summary>
    /// Falls back to the transform's screen position when no corners are found.
    /// </summary>
    public Vector3 GetCenter(GameObject go)
    {
        Vector3 center, dimensions;
        GetCenterAndDimensions(go, out center, out dimensions);
        return center;
    }
}
