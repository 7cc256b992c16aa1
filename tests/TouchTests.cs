/*
 * Tests touch gestures and twin sticks by feeding Input.touches frame by frame. The constructor
 * resets the host and sets a 1000 by 1000 screen, so a pixel position divided by 1000 gives the
 * normalized values in the expected strings. Frame steps the host 0.1 seconds and then updates
 * either the touch manager or, once a test sets Sticks, the stick manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TouchTests
{
    /// <summary>
    /// Shared instance from GetInstance; only fingers 0 and 1 are registered for tracking.
    /// </summary>
    TouchManager Touches = TouchManager.GetInstance();
    TwinStickManager Sticks;

    public TouchTests()
    {
        Host.Reset();
        Screen.width = Screen.height = 1000;
        Touches.SetTouchIDToTrack(0);
        Touches.SetTouchIDToTrack(1);
    }

    static Touch At(int id, TouchPhase phase, float x, float y)
    {
        Touch touch = new Touch();
        touch.fingerId = id;
        touch.phase = phase;
        touch.position = new Vector2(x, y);
        return touch;
    }

    // One frame of the host with these touches, then the sticks' or the touch manager's update.
    void Frame(params Touch[] touches)
    {
        Input.touches = touches;
        Host.Step(0.1f);
        if (Sticks != null)
            Sticks.Update();
        else
            Touches.Update();
    }

    void Tap(float x, float y, int heldFrames = 1, float endX = -1)
    {
        Frame(At(0, TouchPhase.Began, x, y));
        for (int i = 1; i < heldFrames; ++i)
            Frame(At(0, TouchPhase.Stationary, x, y));
        // With endX set the finger lifts elsewhere, turning the tap into a move.
        Frame(At(0, TouchPhase.Ended, endX < 0 ? x : endX, y));
        // The empty frame after release lets each monitor finish the gesture.
        Frame();
    }

    [Fact]
    public void DragsReportStartAndDeltaWhileDownAndPastTheirMinimum()
    {
        List<string> drags = new List<string>();
        Touches.AddDragMonitor((Start, Delta, ID) => drags.Add(ID + " " + Start + " " + Delta), 0.1f);
        // Finger 12 is never registered for tracking, so its 0.4 move is not reported.
        Frame(At(0, TouchPhase.Began, 100, 100), At(12, TouchPhase.Began, 500, 500));
        Frame(At(0, TouchPhase.Moved, 150, 100), At(12, TouchPhase.Moved, 900, 500));
        // The move to 150 is 0.05 from the start, under the 0.1 minimum; at 300 it is 0.2,
        // reported once with start (0.10, 0.10). The release at 400 adds nothing.
        Frame(At(0, TouchPhase.Moved, 300, 100));
        Frame(At(0, TouchPhase.Ended, 400, 100));
        Assert.Equal(new[] { "0 (0.10, 0.10) (0.20, 0.00)" }, drags);
    }

    [Fact]
    public void TapsNeedAShortStillTouchInTheirTimeAndArea()
    {
        List<string> taps = new List<string>();
        Touches.AddTapMonitor((Location, TapTime, ID) => taps.Add(ID + " " + Location), 0.05f, 0.0f, 0.0f, 0.5f, 0.3f, 0.0f, 0.5f);
        // Only the first tap is reported: the others start at x 0.4, start at y 0.7, end at
        // another point, or are held for 8 frames.
        Tap(100, 200);
        Tap(400, 200);
        Tap(100, 700);
        Tap(100, 200, 1, 200);
        Tap(100, 200, 8);
        Assert.Equal(new[] { "0 (0.10, 0.20)" }, taps);
    }

    [Fact]
    public void SwipesNeedDistanceAndAnAllowedDirection()
    {
        List<string> swipes = new List<string>();
        Touches.AddDirSwipeMonitor((Direction, Start, SwipeTime, ID) => swipes.Add(Direction + " " + Start), false, true, true, true, 0.1f);
        // A move from 0.1 to 0.4 is reported as Right, the reverse is not reported, and a 0.05
        // move is too short; the move from y 500 down to 200 comes out as Up.
        Tap(100, 500, 2, 400);
        Tap(400, 500, 2, 100);
        Tap(100, 500, 2, 150);
        Frame(At(0, TouchPhase.Began, 500, 500));
        Frame(At(0, TouchPhase.Ended, 500, 200));
        Assert.Equal(new[] { "Right (0.10, 0.50)", "Up (0.50, 0.50)" }, swipes);
    }

    void Pinch(float fromLeft, float fromRight, float toLeft, float toRight)
    {
        Frame(At(0, TouchPhase.Began, fromLeft, 500), At(1, TouchPhase.Began, fromRight, 500));
        Frame(At(0, TouchPhase.Moved, toLeft, 500), At(1, TouchPhase.Moved, toRight, 500));
        Frame(At(0, TouchPhase.Ended, toLeft, 500), At(1, TouchPhase.Ended, toRight, 500));
        Frame();
    }

    [Fact]
    public void PinchesGoFromOpenToClosedOrBack()
    {
        List<string> pinches = new List<string>();
        Touches.AddPinchMonitor((Type, Finger1, Finger2, PinchTime, ID1, ID2) => pinches.Add(Type + " " + ID1 + ID2 + " " + Finger1.z));
        Pinch(100, 900, 450, 550);
        Pinch(450, 550, 100, 900);
        // Closing from 300/700 is not reported. Finger1.z is the first finger's end position: 0.45
        // after closing and 0.1 after opening.
        Pinch(300, 700, 450, 550);
        Assert.Equal(new[] { "In 01 0.45", "Out 01 0.1" }, pinches);
    }

    static float ThumbX()
    {
        return Host.Roots.Find(root => root.name == "TouchPoint").transform.position.x;
    }

    [Fact]
    public void SticksCaptureDragReleaseAndSpringBack()
    {
        TwinStickManager sticks = Sticks = new TwinStickManager(false, true, new Material(), new Material());
        sticks.Initialize();
        Frame(At(0, TouchPhase.Began, 200, 200));
        Frame(At(0, TouchPhase.Moved, 230, 200));
        // The thumb moves 30 pixels to reach 0.6 and 100 to reach 0.9.
        Assert.Equal(0.6f, sticks.GetJoystickPosition(0).x, 3);
        Frame(At(0, TouchPhase.Moved, 300, 200));
        sticks.Draw();
        Assert.Equal(0.9f, sticks.GetJoystickPosition(0).x, 3);
        Assert.Equal(-255, ThumbX(), 1);
        Assert.Equal(new Vector2(0, 0), sticks.GetJoystickPosition(1));

        // Releasing zeroes the stick at once, while the drawn thumb needs frames to settle from
        // -255 back to -300.
        Frame(At(0, TouchPhase.Ended, 300, 200));
        Assert.Equal(new Vector2(0, 0), sticks.GetJoystickPosition(0));
        for (int i = 0; i < 30; ++i)
            Frame();
        sticks.Draw();
        Assert.Equal(-300, ThumbX(), 0);

        Frame(At(1, TouchPhase.Began, 700, 500));
        // The second stick captures a touch at its own position, (0.7, 0.5).
        Assert.Equal(new Vector2(0.7f, 0.5f), sticks.GetCurrentScreenSpaceAnchorPosition(1));

        Host.Reset();
        TwinStickManager moving = Sticks = new TwinStickManager(true, false, new Material(), new Material());
        moving.Initialize();
        Frame(At(0, TouchPhase.Began, 200, 200));
        Frame(At(0, TouchPhase.Moved, 300, 200));
        // With moving anchors the first anchor follows the drag to 0.255, while the second stick
        // keeps its anchor at (0.8, 0.2) when touched at (0.7, 0.5).
        Assert.Equal(0.255f, moving.GetCurrentScreenSpaceAnchorPosition(0).x, 3);
        Frame(At(1, TouchPhase.Began, 700, 500));
        Assert.Equal(new Vector2(0.8f, 0.2f), moving.GetCurrentScreenSpaceAnchorPosition(1));

        // Initialized again for a parameter change: still two thumbs, each at its stick's anchor.
        moving.Initialize();
        moving.Draw();
        Frame();
        Assert.Equal(new[] { -300.0, 300.0 }, Host.Roots.FindAll(root => root && root.name == "TouchPoint").ConvertAll(root => System.Math.Round(root.transform.position.x)));
    }
}
