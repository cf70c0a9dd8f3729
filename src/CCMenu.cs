/*
 * Keeps a menu's registered touch targets and routes each touch phase through them in a fixed
 * priority: scroll views, then sliders, then IControlItem controls in sorted order, then swipe
 * buttons. The controls list holds the order and controlsSet is used for duplicate checks, so the
 * two must change together. Adding a control queues one end-of-frame re-sort, so the lowest sort
 * value is asked first. Each touch method returns true once a target consumes the touch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

// menu for processing touches
public class CCMenu
{
	private List<tk2dSlider> sliderTkList;
	private List<tkScroll> scrollTkList;
    /// <summary>
    /// Reused scratch buffer of control and sort-value pairs; SortByZTkButtons clears it on every
    /// call.
    /// </summary>
    private readonly List<KeyValuePair<IControlItem, float>> _SortByZTkButtons_list = new List<KeyValuePair<IControlItem, float>>();
	private List<tkSwipeButton> swipeBtnList;
	private List<IControlItem> controls;
	/// <summary>
	/// Mirror of controls used for membership tests; AddIControl, RemoveIControl and ClearContent
	/// keep it in step with the list.
	/// </summary>
	private HashSet<IControlItem> controlsSet;
	/// <summary>
	/// The queued end-of-frame sort, or null when none is pending, so many additions in one frame
	/// share a single sort.
	/// </summary>
	private Coroutine sortButtons;

	public event Action ScreenSizeChanged;

	public CCMenu ( )
	{
		controls        = new List<IControlItem>();
		controlsSet     = new HashSet<IControlItem>();
		sliderTkList    = new List<tk2dSlider>();
		scrollTkList    = new List<tkScroll>();
		swipeBtnList	= new List<tkSwipeButton>();
	}

	public void ClearContent() {
		controls.Clear();
		controlsSet.Clear();
		sliderTkList.Clear();
		scrollTkList.Clear();
		swipeBtnList.Clear();
	}

	public void IssueScreenSizeChanged()
	{
		if (ScreenSizeChanged != null)
		{
			ScreenSizeChanged();
		}
	}

    public void SortByZTkButtons()
    {
        var list = _SortByZTkButtons_list;
        list.Clear();
			
        // create list to be sorter
        for (int i = 0; i < controls.Count; i++)
        {
			list.Add(new KeyValuePair<IControlItem, float>(controls[i], GetControlSortValue(controls[i])));
        }

        //sorting
        list.Sort((x, y) => x.Value.CompareTo(y.Value));

        // back to controls
        controls.Clear();
        for (int i = 0; i < list.Count; i++)
            controls.Add(list[i].Key);
    }

	/// <summary>
	/// Example: at z 5 on "messages" gives -195, at z 0 on "GUI" gives -100, and at z -50 on any
	/// other layer gives -50, so they are asked in that order.
	/// </summary>
	private static float GetControlSortValue(IControlItem item)
	{
		var result = item.transformHolder.position.z + item.addZ;
		switch (LayerMask.LayerToName(item.transformHolder.gameObject.layer))
		{
		case "GUI":
		case "maskedContent":
			result -= 100;
			break;
			
		case "messages":
			result -= 200;
			break;
		}
		return result;
	}

    public void AddIControl(IControlItem btn)
    {
		if (controlsSet.Contains(btn)) { return; }
        controls.Add(btn);
		controlsSet.Add( btn );
        if (sortButtons == null)
        {
			// Only the first addition in a frame starts the coroutine; it resets this field after
			// sorting, so later additions queue a new pass.
			sortButtons = CoroutineHelper.StartCoroutineWrapper(SortButtonsAtEndOfFrame());
        }
    }

	public void RemoveIControl(IControlItem btn)
	{
		if (controlsSet.Contains(btn))
		{
			controls.Remove(btn);
			controlsSet.Remove(btn);
		}
	}

	public void AddTkScroll(tkScroll scr) {
        scr.onMovedDeltaScroll += UnselectButtons;
		scrollTkList.Add(scr);
	}

	public void RemoveTkScroll( tkScroll scr ) {
		scrollTkList.Remove(scr);
	}

	private IEnumerator SortButtonsAtEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		SortByZTkButtons();
		sortButtons = null;
	}

	public void AddTkSlider( tk2dSlider slider ) {
		sliderTkList.Add(slider);
	}

	public void RemoveTkSlider( tk2dSlider slider ) {
		sliderTkList.Remove(slider);
	}

	public void AddSwipeButton( tkSwipeButton btn ) {
		swipeBtnList.Add(btn);
	}

	public void RemoveSwipeButton( tkSwipeButton btn ) {
		swipeBtnList.Remove(btn);
	}

	public void UnselectButtons ()
	{
		for( int i = 0; i < controls.Count; i++ ) {
			controls[i].unselect();
		}
	}
	
	public bool TouchBegin(Vector2 position, Vector2 guiPos)
	{
		// Every scroll view sees the begin; after that, the first slider that accepts ends the
		// dispatch.
		foreach( var scrollTk in scrollTkList ) {
			scrollTk.touchBegin(guiPos);
		}
		foreach( var slider in sliderTkList ) {
			if( slider.touchBegin( slider.isGUI ? guiPos : position ) ) {
				return true;
			}
		}
        bool touchBeginRetVal = false;
	    for (int i = 0; i < controls.Count; i++)
	    {
	        if (controls[i].TouchBegin(controls[i].needGuiPos ? guiPos : position))
	        {
                touchBeginRetVal = true;
                break;
	        }
	    }
		// Swipe buttons are polled even when a control already took the begin.
		foreach( var swipeBtn in swipeBtnList ) {
			if( swipeBtn.touchBegin( swipeBtn.isGUI ? guiPos : position ) ) {
				touchBeginRetVal = true;
				break;
			}
		}
		return touchBeginRetVal;
	}
	
	public bool TouchMove(Vector2 position, Vector2 guiPos)
	{
		bool scrollsChanged = false;
		foreach( var scrollTk in scrollTkList ) {
			if(scrollTk.touchMove(guiPos)) {
				scrollsChanged = true;
			}
		}

		// A moving scroll consumes the move before sliders and controls see it.
		if( scrollsChanged ) {
			return true;
		}

		foreach( var slider in sliderTkList ) {
			if( slider.touchMove( slider.isGUI ? guiPos : position ) ) {
				return true;
			}
		}

		bool touchMoveRetVal = false;
		for (int i = 0; i < controls.Count; i++)
		{
		    if (controls[i].TouchMove(controls[i].needGuiPos ? guiPos : position)) {
		        // Controls after the one that took the move are unselected, so only the earliest
		        // taker in sort order stays selected.
		        for (int j = i + 1; j < controls.Count; j++) {
		            controls[j].unselect();
		        }
				touchMoveRetVal = true;
                break;
            }
		}
		foreach( var swipeBtn in swipeBtnList ) {
			if( swipeBtn.touchMove( swipeBtn.isGUI ? guiPos : position ) ) {
				touchMoveRetVal = true;
				break;
			}
		}
		return touchMoveRetVal;
	}
	
	public bool TouchEnd(Vector2 position, Vector2 guiPos)
	{
		foreach( var slider in sliderTkList ) {
			if( slider.touchEnd( slider.isGUI ? guiPos : position ) ) {
                UnselectButtons();
				return true;
			}
		}

		// Every scroll view receives the end; one that ends clears selections but does not stop
		// the controls from being checked.
		foreach( var scrollTk in scrollTkList ) {
			if( scrollTk.touchEnd(guiPos) ) {
                UnselectButtons();
			}
		}
		
        for (int i = 0; i < controls.Count; i++)
        {
            IControlItem item = controls[i];
		    if (item.TouchEnd( item.needGuiPos ? guiPos : position ))
		    {
		        UnselectButtons();
				return true;
		    }
        }

		foreach( var swipeBtn in swipeBtnList ) {
			if( swipeBtn.touchEnd( swipeBtn.isGUI ? guiPos : position ) ) {
				return true;
			}
		}
        return false;
	}

	public bool Scrolling
	{
		get {
			foreach( var scr in scrollTkList ) {
				if(scr.scrolled) {
					return true;
				}
			}

			return false;
		}
	}
}
