// Needs first-commit files: CCMenu.cs, CCMenuItem.cs, CCMenuControl.cs, IControlItem.cs, MaskedCameraScript.cs
// (and the new Scroll.cs, tkScroll.cs, tk2dSlider.cs, tkSwipeButton.cs, iPhoneToMouse.cs).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ScrollTests
{
    public ScrollTests() => EngineLoop.Reset();

    // A horizontal scroll of 5 pages of 100 pixels (0.01 world units each) over a moved object at x = 0.
    static Scroll MakeScroll(out Transform content)
    {
        // The GUI camera carries CCMenuControl, whose menu passes touches on to the scroll.
        var camGo = new GameObject("GUICamera");
        camGo.AddComponent<Camera>();
        camGo.AddComponent<CCMenuControl>();

        var go = new GameObject("scroll");
        content = new GameObject("content").transform;
        content.parent = go.transform;
        var scroll = go.AddComponent<Scroll>();
        scroll.movedObject = content.gameObject;
        // 100 pixels × 0.01 make one page one world unit wide, so page n sits at x = -n.
        scroll.pixelSize = 0.01f;
        scroll.pageSize = 100;
        scroll.width = 100;
        scroll.height = 100;
        scroll.pagesCount = 5;
        // Commit applies the settings, and the frame lets the engine run the scroll's start-up.
        scroll.Commit();
        EngineLoop.Frame();
        return scroll;
    }

    [Fact]
    public void ScrollToPageMovesThereAndReportsThePage()
    {
        var scroll = MakeScroll(out Transform content);
        int reported = -1;
        scroll.onScrollToPage += p => reported = p;

        scroll.ScrollToPage(3);
        // ScrollToPage animates, and 60 frames give it time to settle.
        for (int i = 0; i < 60; i++) EngineLoop.Frame();

        Assert.Equal(3, scroll.currentPage);
        Assert.Equal(3, reported);
        Assert.Equal(-3f, content.localPosition.x, 3);
    }

    [Fact]
    public void NoFurtherThanTheLastPageNorBeforeTheFirst()
    {
        var scroll = MakeScroll(out Transform content);

        // setToPage moves at once and clamps 9 to the last page, 5 − 1 = 4.
        scroll.setToPage(9);
        Assert.Equal(4, scroll.currentPage);
        Assert.Equal(-4f, content.localPosition.x, 3);

        // A negative page is clamped to the first page, 0.
        scroll.ScrollToPage(-2);
        for (int i = 0; i < 60; i++) EngineLoop.Frame();
        Assert.Equal(0, scroll.currentPage);
        Assert.Equal(0f, content.localPosition.x, 3);

        // With two pages the scroll stands on the last one, and a drag of 1 does not take it past
        // page 1.
        scroll.pagesCount = 2;
        scroll.setToPage(1);
        scroll.EmulateDragScrollDelta(1);
        for (int i = 0; i < 60; i++) EngineLoop.Frame();
        Assert.Equal(1, scroll.currentPage);
    }

    [Fact]
    public void DragPastHalfAPageSettlesOnTheNextPage()
    {
        var scroll = MakeScroll(out Transform content);
        CCMenu menu = CCMenuControl.instance.menu;

        // From 0.3 to -0.4 is 0.7 of a page to the left, more than the 0.5 needed to move on a
        // page.
        Vector2 from = new Vector2(0.3f, 0), to = new Vector2(-0.4f, 0);
        menu.TouchBegin(from, from);
        // TouchMove returns true here, for a move made while the touch is on the scroll.
        Assert.True(menu.TouchMove(to, to));
        menu.TouchEnd(to, to);
        for (int i = 0; i < 60; i++) EngineLoop.Frame();

        Assert.Equal(1, scroll.currentPage);
        Assert.Equal(-1f, content.localPosition.x, 3);
    }
}
