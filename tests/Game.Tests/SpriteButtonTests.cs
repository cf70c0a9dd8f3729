// Needs first-commit files: CCMenu.cs, CCMenuItem.cs, CCMenuControl.cs, IControlItem.cs, iPhoneTouchPhase.cs, CheckBoxSpriteButton.cs
// (and the new SpriteButton.cs, iPhoneToMouse.cs, tkScroll.cs, tkSwipeButton.cs, tk2dSlider.cs).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SpriteButtonTests
{
    public SpriteButtonTests() => EngineLoop.Reset();

    // A GUI camera with the menu control, and a 1 x 1 world-unit button sprite at (2, 1) on the GUI layer.
    static (Camera cam, SpriteButton button) Scene()
    {
        // An orthographic size of 5 shows 10 world units from top to bottom.
        var camGo = new GameObject("GUICamera");
        var cam = camGo.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5;
        camGo.transform.position = new Vector3(0, 0, -10);
        camGo.AddComponent<CCMenuControl>();

        var go = new GameObject("btnOk");
        go.layer = LayerMask.NameToLayer("GUI");
        go.transform.position = new Vector3(2, 1, 0);
        var sprite = go.AddComponent<tk2dSprite>();
        // Dividing by the sprite's own size scales it to 1 × 1, so the button spans x 1.5 to 2.5
        // and y 0.5 to 1.5.
        Vector3 size = go.GetComponent<Renderer>().bounds.size;
        sprite.scale = new Vector3(1 / size.x, 1 / size.y, 1);
        var button = go.AddComponent<SpriteButton>();
        EngineLoop.Frame(); // Start registers the button; the menu sorts at frame end
        return (cam, button);
    }

    static void Tap(Camera cam, Vector3 world)
    {
        // The touch goes down on one frame and up on the next; the button fires on release.
        Input.TouchDown(0, cam.WorldToScreenPoint(world));
        EngineLoop.Frame();
        Input.TouchUp(0);
        EngineLoop.Frame();
    }

    [Fact]
    public void TapInsideFiresItsHandlerAndSelector()
    {
        var (cam, button) = Scene();
        var receiver = new GameObject("window").AddComponent<Receiver>();
        int released = 0;
        button.onRelease += () => released++;
        // On release the button calls the selector by name on the target, passing param.
        button.target = receiver.gameObject;
        button.selector = "OnOk";
        button.param = "card7";

        // (2.3, 1.2) lies inside the button's 1 × 1 square.
        Tap(cam, new Vector3(2.3f, 1.2f, 0));

        Assert.Equal(1, released);
        Assert.Equal("card7", receiver.got);
    }

    [Fact]
    public void TapOutsideDoesNotFire()
    {
        var (cam, button) = Scene();
        int released = 0;
        button.onRelease += () => released++;

        // x 3.2 is past the right edge at 2.5, and (-2, -1) is far from the button.
        Tap(cam, new Vector3(3.2f, 1f, 0));
        Tap(cam, new Vector3(-2f, -1f, 0));

        Assert.Equal(0, released);
    }

    [Fact]
    public void SwitchedOffButtonDoesNotFire()
    {
        var (cam, button) = Scene();
        int released = 0;
        button.onRelease += () => released++;
        button.switchButtonOn(false);

        Tap(cam, new Vector3(2f, 1f, 0));

        Assert.Equal(0, released);
    }

    [Fact]
    public void TapOnCheckBoxFlipsItsState()
    {
        var (cam, button) = Scene();
        var go = button.gameObject;
        // The plain button is swapped for a check box on the same sprite, and the frame lets it
        // register with the menu.
        Object.DestroyImmediate(button);
        var check = go.AddComponent<CheckBoxSpriteButton>();
        EngineLoop.Frame();
        int switched = 0;
        check.StateSwitched += sender => switched++;

        Tap(cam, new Vector3(2f, 1f, 0));

        // The check box starts unchecked, so one tap turns it on and raises StateSwitched once.
        Assert.True(check.state);
        Assert.Equal(1, switched);
    }

    [Fact]
    public void WhileTheTutorialRunsOnlyTheButtonItExpectsWorksAndMovesItOn()
    {
        // The game scene's controller and tutorial (neither starts: only the press rules are under test).
        var sceneObject = new GameObject("SceneControl");
        var scene = sceneObject.AddComponent<SceneControl>();
        // The controller and the tutorial are disabled so they do not run; only their fields are
        // read by the button's press rules.
        scene.enabled = false;
        scene.loadingComplete = true; // a city has loaded: the tutorial runs
        scene.shadowSurface = new GameObject("shade", typeof(SpriteFadeInOut), typeof(SpriteButton));
        scene.tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
        scene.tutorial.enabled = false;
        var (cam, button) = Scene();
        var receiver = new GameObject("window").AddComponent<Receiver>();
        button.target = receiver.gameObject;
        button.selector = "OnOk";
        button.param = "ok";
        // With the tutorial unfinished and at step 1, presses are limited to what the step
        // expects.
        DataCore.tutorialFinished = false;
        Tutorial.step = 1;
        try
        {
            // An ordinary button does nothing and the step stays at 1.
            Tap(cam, new Vector3(2f, 1f, 0));
            Assert.Null(receiver.got);
            Assert.Equal(1, Tutorial.step);

            // Once renamed, the button is the one this step waits for, so it fires and moves the
            // tutorial on.
            button.gameObject.name = "shadowSurfacePlane"; // the shade that turns the first dialog's pages
            Tap(cam, new Vector3(2f, 1f, 0));
            Assert.Equal("ok", receiver.got);
            Assert.Equal(2, Tutorial.step);
        }
        finally
        {
            // Resetting these statics keeps later tests in the collection free of the tutorial's
            // limits.
            DataCore.tutorialFinished = false;
            Tutorial.step = 0;
            WindowsController.Clear();
        }
    }

    public class Receiver : MonoBehaviour
    {
        public string got;
        /// <summary>
        /// OnOk is private and is reached by the name held in the button's selector.
        /// </summary>
        void OnOk(string param) => got = param;
    }
}
