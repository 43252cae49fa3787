/*
 * Drives a vertical bet slider built from a stack of chip objects, a thumb and a row of runway
 * lights. InitializeStack must run first: it sets the maximum bet and slider size, then builds the
 * lights and the ChipData array, then places the slider. Each Update hides chips above the slider
 * and drops chips below it one at a time. It also sways, bounces and scales them, eases toward a
 * target, snaps to evenly spaced points and writes the bet to a label. Touch input arrives through
 * OnDragSlider, Increment and OnRelease, and OnChangeValue rereads the max bet and snap count from
 * labels.
 */
using UnityEngine;

public class BetSlider : MonoBehaviour
{
    /// <summary>
    /// Besides the minimum seconds between taps, this value also scales the snap tolerance and the
    /// chips' sway ease-in rate.
    /// </summary>
    public const float MyTapDelayTime = 0.25f;
    /// <summary>
    /// Seconds a press must last before Update starts easing the slider toward the touch.
    /// </summary>
    private const float MyHoldDelayTime = 0.5f;
    /// <summary>
    /// Added per chip to the sway time offset, so neighbouring chips swing slightly out of phase.
    /// </summary>
    private const float MyDropTime = 0.005f;
	
	/// <summary>
	/// Bets at or above this show as ALL IN; InitializeStack sets it equal to the max bet.
	/// </summary>
	public int MyChipStackValue = 20000;
    public GameObject MySliderGroup;
    public GameObject MySliderObject;
    public GameObject MyThumbGroup;
    public GameObject MyChipPrefab;    
    public UILabel MyBetLabel;
    
    /// <summary>
    /// Filled by InitializeStack; Update and SnapThumbToPosition index it directly, so
    /// InitializeStack must run before the first frame.
    /// </summary>
    private ChipData[] MyChips;

    /// <summary>
    /// Phase step between neighbouring runway lights, in radians.
    /// </summary>
    private float MyLightCycles = 0.5f;
    /// <summary>
    /// Rate at which the light wave advances, in radians per second of Time.fixedTime.
    /// </summary>
    private float MyLightSpeed = 0.5f;

    // Processing
    public int MyBet;

	public bool ShowGhost;
    
    public int MyBetTapValue = 200;
    public int MyBetTaps = 1;
    /// <summary>
    /// Counted down in Update; a release in Increment only moves the slider once this reaches zero.
    /// </summary>
    public float MyTapDelay = MyTapDelayTime;
   
    public float MyChipScale = 1;
    
    /// <summary>
    /// Number of snap points and of runway lights; it is also an integer divisor, so it must be
    /// positive.
    /// </summary>
    public int MySnapCount = 10;
    public UILabel MyWalletLabel;

    /// <summary>
    /// Inverted by MyGlobalScale to turn touch and world positions into slider-local units.
    /// </summary>
    public float MyLocalScale;
    
    /// <summary>
    /// Kept at 1 or more by the MyMaxBet setter.
    /// </summary>
    private int myMaxBet;
    /// <summary>
    /// Stored by the MySliderSize setter. The getter reads the collider instead, while
    /// MyHalfSliderSize and MyChipSpacing use this stored value.
    /// </summary>
    private float mySliderSize;
    /// <summary>
    /// Number of chips BuildChips creates.
    /// </summary>
    public int MyChipCount;
    private float MyHoldDelay = MyHoldDelayTime;
    private float MyScaleHover = 1.3f;
    
    /// <summary>
    /// Set once the hold delay runs out; cleared on release or when InterpToPosition arrives.
    /// </summary>
    private bool isInterping;
    private bool isHolding;
  
    public UILabel MySnapPositionsLabel; 
    /// <summary>
    /// Target in centered slider coordinates, the same space as MySliderActualPosition.
    /// </summary>
    private float MyInterpTargetPosition;
    
    /// <summary>
    /// On the first Update the slider is placed one tap step above the bottom.
    /// </summary>
    public bool Started = false;

    private bool DoBounce;
    /// <summary>
    /// Counts down from 10 by the decay each frame while a bounce runs.
    /// </summary>
    private float MyBouncePosition;

    public float MyDropTimer;
    /// <summary>
    /// Index of the chip currently being dropped; it climbs toward MyChipSliderIndex one step at a
    /// time.
    /// </summary>
    public int MyLastDroppedChip;
    /// <summary>
    /// Armed by OnRelease and consumed by the next SwayChips call.
    /// </summary>
    private bool isSwayable;
   
    public bool isOver = false;
    
    // Light Still
    public GameObject MyRunwayDot;
    private BetSliderRunwayLight[] MyLights;
    
    // Accessors
    
    /// <summary>
    /// Touch position in object space
    /// </summary>
    public float MyTouchPosition {
        // Casts a ray from the current touch through the UI camera and takes the world y one unit
        // along it; callers multiply by MyGlobalScale to get a slider-local height.
        get {
            Vector3 assumedPosition = UICamera.currentTouch.pos;
            Ray ray = UICamera.currentCamera.ScreenPointToRay(assumedPosition);
            float raycast = ray.GetPoint(1f).y;
            return raycast;
        }
    }
    
    public Vector3 MyPosition {
        get {
            if (MySliderGroup != null) {
                // Scales the world position into slider units, or gives zero without a group.
                return MySliderGroup.transform.position * MyGlobalScale;
            }
            return Vector3.zero;
        }
    }
    
    public float MyGlobalScale {
        get {
            // For example, a MyLocalScale of 0.0025 gives 400. A zero or negative value logs a
            // warning and gives 1.
            if (MyLocalScale > 0) {
                return 1 / MyLocalScale;
            }
            Debug.LogWarning("MyLocalScale: " + MyLocalScale);
            return 1f;
        }
    }
    
    public int MyMaxBet {
        get {
            return myMaxBet;
        }
        set {
            // Zero or negative values are stored as 1.
            if (value > 0) {
                this.myMaxBet = value;
            } else {
                myMaxBet = 1;
            }
        }
    }

    public int MyBetTapCount {
        get {
            // Integer division: a max bet of 20000 with a 200 tap value gives 100 taps.
            return MyMaxBet / MyBetTapValue;
        }
    }
    
    public int MyBetTapIndex {
        get {
            // Truncates the normalized position times the tap count: 0.37 × 100 gives 37, which
            // Update turns into a bet of 37 × 200 = 7400.
            return (int)(MySliderPositionNormalized * MyBetTapCount); 
        }
    }

    public int GetBetTapIndex (float sliderPosition) {
        // Same as MyBetTapIndex, but for a given centered position instead of the thumb's.
        float normalized  = (sliderPosition + MyHalfSliderSize) / MySliderSize;
        return (int)(normalized * MyBetTapCount);
    }
    public float MyBetTapSpacing {
        get {
            // Slider length covered by one tap, e.g. 600 / 100 = 6 units.
            return MySliderSize / MyBetTapCount;
        }
    }

    public float MyBetTapCountBetweenSnaps {
        get {
            // Divides as integers before converting, so 105 taps over 10 snaps gives 10, not 10.5.
            return MyBetTapCount / MySnapCount;
        }
    }   
   
    public float MySliderSize {
        get {
            // Returns the collider height. It falls back to 1 when there is no group or the height
            // is not positive.
            float height = 0; 
            if (MySliderGroup != null) { 
                height = MySliderGroup.GetComponent<BoxCollider>().size.y;
            }
            if (height > 0) {
                return height;
		    }
		   return 1f;
        }
        set {
            mySliderSize = value;
        }
    }
    
    public float MyHalfSliderSize
    {
        get {
            return mySliderSize / 2;
        }
    }
    
    public float MySliderActualPosition
    {
        get {
            if (MySliderObject != null) {
                // Thumb's local y, centered on 0 so that it ranges over ±half the slider size.
                return MySliderObject.transform.localPosition.y;
            }
		    return 0;		    
        }
        set {
            // Writes are clamped to ±MyHalfSliderSize. With a size of 600, setting 400 places the
            // thumb at 300.
            Vector3 to = new Vector3 ( 0, value, 0);
		    if (value > MyHalfSliderSize) {
			    to.y = MyHalfSliderSize;
		    }  else if (value < -MyHalfSliderSize) {
		        to.y = -MyHalfSliderSize;
		    }
		    MySliderObject.transform.localPosition = to;
        }
    }
    
    public float MySliderAbsolutePosition
    {
        get {
            // Shifts the centered position so the bottom of the slider reads 0.
            return MySliderActualPosition + MyHalfSliderSize;
        }
        set {
            MySliderActualPosition = value - MyHalfSliderSize;
        }
    }
    
    public float MySliderPositionNormalized
    {
        get {
            // Divides by the collider-based size, so 0 is the bottom and 1 is the top when both
            // sizes agree.
            return MySliderAbsolutePosition / MySliderSize;
        }
        
        set {
		    // Values outside 0..1 are pinned to the nearest end.
		    if (value <= 1 && value >= 0) {
		        MySliderAbsolutePosition = value * MySliderSize;
		    } else if (value < 0) {
		        MySliderAbsolutePosition = 0;
		    } else {
				MySliderAbsolutePosition = MySliderSize;
		    }
        }
    }
    
    public float MyChipSpacing
    {
        get {
            // Slider length per chip: 600 units over 30 chips gives 20. Otherwise it logs a
            // warning and returns 1.
            if (mySliderSize > 0 &&	MyChipCount > 0) {
                return mySliderSize / MyChipCount;
            }
            Debug.LogWarning("slider size: " + mySliderSize + " chips: " + MyChipCount);
            return 1f;
        }
    }

    public int MyChipSliderIndex {
        get {
            // Counts chips from the bottom up to the thumb, e.g. (0 + 300) / 20 = 15. The result
            // is capped at the last chip index.
            float index = (MySliderActualPosition + MyHalfSliderSize) / MyChipSpacing;
			if (index > MyChips.Length - 1) {
				 index = MyChips.Length - 1;
			}
			
			return (int)index;
        }
    }
    public int MyValuePerSnap {
        get {
            // Bet amount per snap step, e.g. 20000 / 10 = 2000.
            return MyMaxBet / MySnapCount;
        }
    }
    
    public float MySnapSpacing
    {
        get {
            // Distance between snap points and between runway lights.
            return MySliderSize / MySnapCount;
        }
    }

    public int MySnapSliderIndex {
        get {
            // Truncation picks the snap point at or below the thumb.
            int index = (int)(MySliderPositionNormalized * MySnapCount);
		    return index;
        }
    }

    public float MySnapSliderPosition {
        get {
            return MySnapSliderIndex * MySnapSpacing;
        }
    }

    public float MyDistanceToSnapPoint {
        get {
            // Positive when the thumb sits above the snap point below it.
            float to = MySnapSliderIndex * MySnapSpacing;
	        return MySliderAbsolutePosition - to;
        }
    }
    
    public float MySnapTollerance {
        get {
            // A quarter of the snap spacing, e.g. 60 × 0.25 = 15.
            return MySnapSpacing * MyTapDelayTime;
        }
    }
    
    public bool isSnapping {
        get {
            // With spacing 60 and an absolute position of 130, the point below is 120 and the
            // distance 10 is under 15, so this is true.
            bool nearSnap = MyDistanceToSnapPoint < MySnapTollerance;
            return nearSnap;
        }
    }
    
    
    /// <summary>
    /// This is called when the user drags the slider
    /// </summary>
    public void OnDragSlider () {
        // Moves the thumb straight to the touch. The target follows it so interpolation does not
        // pull it back, and zero taps lets Update snap it.
        MySliderActualPosition = MyTouchPosition * MyGlobalScale;
        MyInterpTargetPosition = MySliderActualPosition;
        MyBetTaps = 0;
    }

    /// <summary>
    /// increments the momement of button presses
    /// </summary>
    public void Increment (bool isPressed, float touchPosition) {
        // The touch gives the target, and the target's side of the thumb gives the step direction.
        MyInterpTargetPosition = MyTouchPosition * MyGlobalScale;
		bool up = MyInterpTargetPosition > MySliderActualPosition;
        if (isPressed) {
            // A press starts the hold timer that Update turns into interpolation.
            isHolding = true;
            MyHoldDelay = MyHoldDelayTime;
        }  
		
		if (!isPressed) {
			// A release steps one tap toward the touch only if the tap delay has elapsed.
			if (MyTapDelay <= 0) {
				MyTapDelay = MyTapDelayTime;
                int dir = (up) ? 1:-1;
                MyBetTaps += dir; 
                MySliderActualPosition += MyBetTapSpacing * dir;
				
				// Once the net taps add up to one snap's worth (10 × 200 ≥ 2000), the count resets
				// so Update can snap.
				if (Mathf.Abs(MyBetTaps) * MyBetTapValue >= MyValuePerSnap) {
					MyBetTaps = 0;
				}			
				StartBounce();
			}
			isHolding = false;
			MyHoldDelay = MyHoldDelayTime;
		}
    }
    
    /// <summary>
    /// called when we let go of the slider
    /// </summary>
    public void OnRelease() {
        // Stops holding and easing, and arms one sway for the next frame.
        isHolding = false;
        isInterping = false;
        isSwayable = true;
        MyHoldDelay = MyHoldDelayTime;

    }
    
    /// <summary>
    /// Slider smoothly moving to a snap position
    /// </summary>
    public void InterpToPosition() {
        if (isInterping) {
            // Moves 20% of the remaining gap per frame. When a step falls under 10 units, meaning
            // a gap under 50, it jumps to the target and clears the taps.
            float delta = (MyInterpTargetPosition - MySliderActualPosition) * 0.2f;
            MySliderActualPosition += delta;
            if (Mathf.Abs(delta) < 10) {
                MySliderActualPosition = MyInterpTargetPosition;
                isInterping = false;
				MyBetTaps = 0;
            }
        }
    }
    
    
    private void UpdateChips (ChipData[] chips, float deltaTime, float sliderPosition) {
        foreach (ChipData chip in chips) {
            chip.UpdateChip(deltaTime, sliderPosition);
        }
    }
    
    /// <summary>
    /// frame update
    /// </summary>
    void Update() {
        // One-time setup on the first frame, after InitializeStack has sized the slider.
        if (!Started) {
			MySliderAbsolutePosition = MyBetTapSpacing;
			MyBetTaps = 1;
            Started = true;
        }
		if (MyTapDelay >= 0) {
			MyTapDelay -= Time.deltaTime;
		}
        // Order matters: hiding runs before dropping so chips above the thumb fade first, and
        // UpdateChip then applies the fall and sway offsets set this frame.
        HideChips(MyChips, MySliderActualPosition);
        DropChips(MyChips, MySliderActualPosition, Time.deltaTime, ref MyDropTimer);
        SwayChips(MyChips, MySliderActualPosition);
        BounceSlider(MyChips[MyLastDroppedChip], 0.5f, 1.0f, ref MyBouncePosition);
        UpdateChips(MyChips, Time.deltaTime, MySliderActualPosition);
        InterpToPosition();
        SetScaleTarget(MyChips, MyLastDroppedChip, MySliderActualPosition);
        
        // The thumb takes the rest height of the chip under it, so it moves chip by chip rather
        // than smoothly.
        MyThumbGroup.transform.localPosition = SnapThumbToPosition();
        
        AnimateLights(MyLightCycles, MyLightSpeed);
        
		// Holding Behavior	
		if (isHolding) {
			// After MyHoldDelayTime of holding, easing starts and the timer restarts.
			if (MyHoldDelay > 0) {
			    MyHoldDelay -= Time.deltaTime;
			}
			if (MyHoldDelay < 0) {
				isInterping = true;
				MyHoldDelay = MyHoldDelayTime;
			}
		}

		// Tap Behavior
		if (MyBetTaps == 0) {
            SnapToPosition(MySnapTollerance);
        }

        // The bet comes from the truncated tap index, so it is always a multiple of MyBetTapValue.
        int bet = MyBetTapIndex * MyBetTapValue;
        
        if (bet >= MyChipStackValue) { 
            MyBetLabel.text = "ALL IN\n$" + MyMaxBet;
        } else {
            MyBetLabel.text = "$" + bet;
        }
    }
	                
    public void OnDestroy()
    {
        MyChips = null;    	
    }    
    
    public Vector3 SnapThumbToPosition()
    {
	    Vector3 snapPosition = Vector3.zero;
	    // Picks the chip at the thumb's index; the stack must already be built.
	    ChipData closest = MyChips[MyChipSliderIndex]; // closest chip
	    float snapHeight = closest.MyRestHeight;
        // Apply Y Axis
	    snapPosition.y = snapHeight;
	    return snapPosition;
    }
    
    /// <summary>
    /// Snapped Slider positioning
    /// </summary>
    public void SnapToPosition (float tollerance) {
        // Moves the thumb down to the snap point below it when the thumb is within tolerance of
        // that point.
        if (isSnapping) {
            MySliderAbsolutePosition = MySnapSliderPosition;
        }
    }
    
    public void OnChangeValue() {
        // int.Parse throws on non-numeric label text.
        MyMaxBet = int.Parse(MyWalletLabel.text);
        MySnapCount = int.Parse(MySnapPositionsLabel.text);
    }
    
    private void UpdateLabels() {
    }
	
	/// <summary>
	/// The offset is sin(b) × scale × b, with b falling from 10 by 0.5 per frame, which gives about
	/// 20 frames of shrinking wobble. At b = 10 the offset is about -5.4. It moves only the chip's
	/// sprite, which is reset to zero when no bounce runs.
	/// </summary>
	private void BounceSlider (ChipData chip, float decay, float scale, ref float bounce) {
		Transform chipTransform = chip.MyChipSprite.transform;
		// Bounce if bouncing
		if (DoBounce) {
			Vector3 position = Vector3.zero;
			float offset = Mathf.Sin(bounce) * scale * bounce;
			position.y = offset;				
			if (bounce <= 0) {
				DoBounce = false;
			} else {
				bounce -= decay;
				chipTransform.localPosition = position;
			}
		} else {
			chipTransform.localPosition = Vector3.zero;
		}
	}
	
	private void StartBounce () {
		// The starting value of 10 sets both the bounce height and, together with the decay, its
		// length.
		DoBounce = true;
		MyBouncePosition = 10;
	}
    
    /// <summary>
    /// Drops chips when values have changed
    /// </summary>
    private void DropChips (ChipData[] chips, float sliderHeight, float deltaTime, ref float dropTimer) {
        // The timer drops once per call. After the first reset inside the loop it is 0.02 again,
        // so the index advances at most once per frame. The index steps up by one toward the
        // thumb, or jumps straight down to it.
        dropTimer -= deltaTime;
				
        for (int i=0; i<chips.Length; i++) {
			if (dropTimer <= 0) {

				this.MyLastDroppedChip = (MyLastDroppedChip < MyChipSliderIndex) ? ++MyLastDroppedChip : MyChipSliderIndex;
				dropTimer = 0.02f;
			}
			// Drop does nothing for chips already falling or resting, so repeating this per loop
			// pass only starts new ones.
			for (int c=0; c < MyLastDroppedChip; c++) {				
				chips[c].Drop(sliderHeight);
			}
        }        
    }
    
    /// <summary>
    /// Removes chips when values have changed
    /// </summary>
    private void HideChips (ChipData[] chips, float sliderHeight) {
        // Chips whose rest height is at or above the thumb, and which are not falling, turn
        // invisible and lose their resting state so they can drop again.
        for (int i=0; i<chips.Length; i++) {
            chips[i].Hide(sliderHeight);
        }
    }
        
    /// <summary>
    /// starts a sway
    /// </summary>
    private void SwayChips (ChipData[] chips, float sliderHeight) {
        // Runs once after each release. Above height 200 every chip sways, with time offsets 0.75,
        // 0.755, 0.76 and so on; otherwise all sways freeze.
        if (isSwayable) {
            float offset = 0.75f;
            for (int i=0; i<chips.Length; i++) {
                ChipData chip = chips[i];
                chip.MyThumbHeight = sliderHeight;
                if (sliderHeight > 200) {
                    float amount = 3.25f;
                    chip.StartSway(offset, amount);
                } else {
                    chip.FreezeSway();
                }
                offset += MyDropTime;
            }
            isSwayable = false;
        }
    }
    
    /// <summary>
    /// Animates lights attached to the runway.
    /// </summary>
    private void AnimateLights(float cycles, float speed) {
	    foreach (BetSliderRunwayLight dot in MyLights)
	    {
	        // Each index lags by MyLightCycles radians, so a brightness wave travels along the
	        // row.
	        float offset = (-dot.MyIndex * cycles) + (Time.fixedTime * speed);
	        dot.MyAlpha = Mathf.Sin(offset);
	        dot.UpdateDepth();
	    }
    }
    
    /// <summary>
    /// Sets the scale of the chip.
    /// </summary>
    private void SetScaleTarget(ChipData[] chips, int droppedChip, float sliderHeight)
    {
        
	    for (int i=0; i<chips.Length; i++)
	    {
	    
            // The chip being dropped grows at 2.5 per second up to MyScaleHover (1 to 1.3 takes
            // 0.12 s) while it keeps being dropped. Other chips shrink at 4.5 per second back to
            // 1.
            Transform chipTransform = chips[i].MyGameObject.transform;
		    float scale = chipTransform.localScale.x;
		    
		    // Should be the last dropped chip!
		    if (i == droppedChip) 
		    {
		        if (scale < MyScaleHover) {
			        chips[i].Drop(sliderHeight);

                    scale += 2.5f * Time.deltaTime;
                    chipTransform.localScale = Vector3.one * scale;		
                } else {
                    scale = MyScaleHover;
                    chipTransform.localScale = Vector3.one * MyScaleHover;
                }
		    }
		    // gotta reset the scale for hidden chips 
		    else if (scale > 1)
		    {
			    scale -= 4.5f * Time.deltaTime;
			    Vector3 chipScale = new Vector3(scale, scale, scale);
			    chipTransform.localScale = chipScale;		
            } else {
		        chipTransform.localScale = Vector3.one;		
		    }
	    }
    }
    
    /// <summary>
    /// Builds the chip stack. Then builds chips within that stack.
    /// </summary>
    private ChipData[] BuildChips(Transform parent, GameObject prefab, string chipStackName, int numChips, int depthStart, float chipSpacing, float chipScale, float stackHeight, float localScale) {
        // Without a prefab it logs a warning and returns null.
        if (prefab != null) {
		
            ChipData[] chips = new ChipData[numChips];
            
            GameObject stack = new GameObject();
            stack.name = chipStackName;
            stack.transform.parent = parent;
            stack.transform.localScale = Vector3.one;
            stack.transform.localPosition = Vector3.zero;

            for (int i=0; i < numChips; i++) {
			    GameObject instance = (GameObject)Instantiate(prefab);
			    instance.transform.parent = stack.transform;
                instance.transform.localScale = Vector3.one * chipScale;
			    // Chips start at minus half the stack height and step up by the spacing, which
			    // centers the stack on its parent.
			    float chipHeight = (i * chipSpacing) - (stackHeight/2);
			    instance.transform.localPosition = new Vector3(0, chipHeight, 0);
			    UISprite sprite = instance.GetComponentInChildren<UISprite>();
                // Depth rises with index, so higher chips draw over lower ones.
                sprite.depth = depthStart + i;
			    ChipData chipData = new ChipData(instance, i, depthStart + i, sprite, chipHeight, localScale);
                // A zero slider height here only applies the constructor's position, since no chip
                // is falling or swaying yet.
                chipData.UpdateChip(1f, 0);
                chipData.CheckDepth();
                chips[i] = chipData;
            }
            return chips;
        }
        Debug.LogWarning("no chip prefab found!?");
        return null;
    }    
	
	// Object that holds a chip and all of its features.
	public class ChipData {
	    public GameObject MyGameObject;
	    public UISprite MyChipSprite;
		public int MyIndex;
		public int MyDepth;
		public float MyCurrentHeight;
		
		public float MyThumbHeight;
		
		public bool isStartingToFall;
		public bool isFalling;
		public bool isResting;
		public float MyRestHeight;
		public float MyFallStartHeight;
		private float MyFallSpeed;
        public float MyFallingSpeed;
		 
		// State for swaying
	    private bool isSwaying = false;
        private float MySwayEaseIn = 0;
        public float MySwayAmount = 0;
        public float MySwayTimeOffset;
        public float MySwayPosition = 0;
        private float MyTimePhase;
        public float MyxOriginalPosition;
        public float MyxOffsetPosition;

        public ChipData(GameObject gameObject, int index, int depth, UISprite chipSprite, float restHeight, float localScale, float fallingSpeed = 0.5f) {
            MyGameObject = gameObject;
            // Renames the object to chip_ followed by its index and places it at its rest height.
            gameObject.name = "chip_" + index;
            gameObject.transform.localPosition = new Vector3(0, restHeight, 0);
            MyIndex = index;
            MyDepth = depth;
            MyChipSprite = chipSprite;
            MyCurrentHeight = restHeight;
            MyRestHeight = restHeight;
            isFalling = false;
            isResting = false;
            MyFallSpeed = fallingSpeed;
            MyFallingSpeed = fallingSpeed;
            MyxOriginalPosition = 0;
        }

        /// <summary>
        /// Starts the chip falling from the given height.
        /// </summary>
        public void Drop(float height) {
            // Nothing starts when the start height equals the rest height. Only a chip that is
            // neither falling nor resting begins a fall, with particle 0, a random x offset within
            // ±15 and full alpha.
            MyFallStartHeight = height;
            if (MyFallStartHeight == MyRestHeight) {
                return;
            }
            if (!isFalling && !isResting) {
                ChipParticlePlayer particles = MyGameObject.GetComponent<ChipParticlePlayer>();
                if (particles != null) {
                    particles.PlayParticle(0);
                }
                MyCurrentHeight = MyFallStartHeight;
                MyxOffsetPosition = Random.Range(-15f, 15f);
                MyGameObject.transform.localPosition = new Vector3(MyxOffsetPosition, height, 0);
                MyChipSprite.alpha = 1f;
                isFalling = true;
            }
        }

        /// <summary>
        /// Moves a falling chip down until it reaches its rest height.
        /// </summary>
        public void Fall(float deltaTime) {
            // The speed multiplies by 1.98 each frame. With speed 0.5 and a 0.016 s frame, the
            // first step is 0.024 and the speed becomes 0.99.
            MyCurrentHeight -= deltaTime + MyFallingSpeed * deltaTime;
            MyFallingSpeed += MyFallingSpeed * 0.98f;
            // On passing the rest height, the chip snaps to it, rests, resets its speed and plays
            // particle 1.
            if (MyCurrentHeight < MyRestHeight) {
                isFalling = false;
                isResting = true;
                MyFallingSpeed = MyFallSpeed;
                MyCurrentHeight = MyRestHeight;
                ChipParticlePlayer particles = MyGameObject.GetComponent<ChipParticlePlayer>();
                if (particles != null) {
                    particles.PlayParticle(1);
                }
            }
        }

        public void Hide(float height) {
            // Falling chips are not hidden, so a drop in progress stays visible.
            if (height <= MyRestHeight && !isFalling) {
                MyChipSprite.alpha = 0f;
                isResting = false;
            }
        }

        public void CheckDepth() {
            if (MyChipSprite != null && MyChipSprite.depth != MyDepth) {
                MyChipSprite.depth = MyDepth;
            }
        }

        public void UpdateChip(float deltaTime, float sliderHeight) {
            if (isFalling) {
                Fall(deltaTime);
            }
            if (isSwaying) {
                Sway(deltaTime, sliderHeight, 450.1f, ref MySwayAmount);
            }
            // The x position combines the random drop offset with the sway; y is the falling or
            // resting height.
            float x = MyxOffsetPosition + MySwayPosition;
            float y = MyCurrentHeight;
            MyGameObject.transform.localPosition = new Vector3(x, y, 0);
        }

        public void StartSway(float timeOffset, float amount) {
            // A chip that is already swaying keeps its current sway.
            if (!isSwaying) {
                MySwayEaseIn = 0;
                MySwayTimeOffset = timeOffset;
                MySwayAmount = amount;
                isSwaying = true;
            }
        }

        public void Sway(float deltaTime, float sliderHeight, float range, ref float amount) {
            // The ease-in grows at 0.25 per second up to 1, the amount decays at 0.85 per second
            // to 0, and the phase advances 2 radians per second.
            MySwayEaseIn = (MySwayEaseIn < 1) ? MySwayEaseIn + deltaTime * MyTapDelayTime : 1f;
            amount = (amount > 0) ? amount - deltaTime * 0.85f : 0f;
            MyTimePhase += deltaTime * 2f;
            float wave = Mathf.Sin(MyTimePhase + MySwayTimeOffset) * (amount * 0.01f);
            float distance = Mathf.Abs(sliderHeight - MyCurrentHeight);
            // Only chips within range of the thumb move, more strongly the closer they are. For
            // amount 3.25 at distance 0 the peak is 3.25 × 0.0325 × 450.1, about 47.5, scaled by
            // the ease-in.
            if (distance < range) {
                float falloff = range - distance;
                MySwayPosition = amount * wave * falloff * MySwayEaseIn;
            }
            isSwaying = amount >= 0;
        }

        public void FreezeSway() {
            isSwaying = false;
        }
	}
	
    public void BuildRunwayLights(int zStart) {
        // One light per snap point. The numLights value from InitializeStack arrives here as the
        // starting depth.
        MyLights = new BetSliderRunwayLight[MySnapCount];
        for (int i=0; i<MySnapCount; i++) {
                
                // Create 
                GameObject obj = (GameObject) Instantiate( MyRunwayDot);
                obj.transform.parent = this.transform.parent.transform;
                obj.transform.localScale = Vector3.one;
                UISprite sprite = obj.GetComponentInChildren<UISprite>();
                BetSliderRunwayLight dot = new BetSliderRunwayLight(i, zStart + i, obj, sprite);
                // Lights start at the bottom and step up by the snap spacing, so the last one sits
                // one spacing below the top.
                float sliderHeight = (i * MySnapSpacing) - MyHalfSliderSize;
                dot.MyPosition =  new Vector3(0, sliderHeight, 0);
                MyLights[i] = dot; 
        }     
	}
	
    public void InitializeStack(int maxBet, float scale, int depthStart, float height, int numLights, float initalSliderLocation) {
        MyMaxBet = maxBet;
        // The size must be stored before building, because MyHalfSliderSize and MyChipSpacing read
        // the stored value.
        MyChipStackValue = maxBet;
        MySliderSize = height;
        MyLocalScale = scale;
        BuildRunwayLights(numLights);
        // Chip sprite depths start at 60.
        MyChips = BuildChips(this.gameObject.transform, MyChipPrefab, "ChipStack", MyChipCount, 60, MyChipSpacing, 1f, MySliderSize, MyLocalScale);
		// Places the thumb initalSliderLocation units above the bottom.
		MySliderActualPosition = -(height/2) + initalSliderLocation;
    }
}
