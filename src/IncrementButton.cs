using UnityEngine;

public class IncrementButton : MonoBehaviour
{
    public BetSlider sliderController;

    public enum Direction {slide, up, down};

    public Direction direction = Direction.slide;

    public float MyTouchPosition
    {
        get
        {
            Vector3 MyTouchPosition = ((Vector3)UICamera.currentTouch.pos);

            // Only the y of the ray's point one unit from the camera is kept, so slide presses
            // differ by vertical position alone.
            Ray ray = UICamera.currentCamera.ScreenPointToRay(MyTouchPosition);

            float y = ray.GetPoint(1).y;

            return y;
        }
    }

    /// <summary>
    /// OnRelease runs on every release, whatever the direction; up and down do nothing on press.
    /// </summary>
    void OnPress(bool isPressed)
    {
        switch (direction)
        {
            // We move the slider
            case Direction.slide:

                // We will take into account where we have pressed 
                float MyTouchPosition = this.MyTouchPosition;

                sliderController.Increment(isPressed, MyTouchPosition);

                break;

            case Direction.up:
                break;

            case Direction.down:
                break;
        }


        // You can do something here when the user releases the Increment Button
        if (!isPressed)
        {
            sliderController.OnRelease();
        }
    }

    // We use this to set isOver in the Slider Controller
    void OnHover(bool isOver)
    {
        // Hovering ends whenever the pointer leaves, so the controller sees only the latest
        // button's state.
        sliderController.isOver = isOver;
    }

    // Purely for drag and drop
    void OnDrag(Vector2 delta)
    {
        switch (direction)
        {
            // We progressively increment as it is being dragged
            case Direction.slide:

                sliderController.OnDragSlider();

                break;

            case Direction.up:
                break;

            case Direction.down:
                break;
        }
    }
}
