using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Класс анимирует показ и закрытие окна в виде слоев, которые по очереди выезжают снизу вверх.
 * 
 * Как использовать?
 * 1) Каждому объекту окна, который должен участвовать в анимации, нужно задать тег 'wnd_l' + Layer.
 * Здесь Layer это номер слоя. Учитываются только объекты, у которых есть спрайт tk2d.
 * Когда окно вызывается, анимация проходит слой за слоем. mWindowLayers нагляднее всего показывает
 * структуру слоев, по которой проходит анимация.
 */
[RequireComponent(typeof(GUIWindow))]
class GUIWindow_AnimateSlideLayers : MonoBehaviour
{
    GUIWindow GuiWndRef;
    public delegate void OnAnimateFinishedDelegate( GUIWindow_AnimateSlideLayers Sender );
    public event OnAnimateFinishedDelegate OnAnimateFinished;
    void RaiseEvent_OnAnimateFinished() { if ( OnAnimateFinished != null ) OnAnimateFinished( this ); }

    public float SlideInTime = 0.5f;
    public float SlideOutTime = 0.5f;
    
    void Awake()
    {
        GuiWndRef = gameObject.GetComponent<GUIWindow>();
        GuiWndRef.OnBeforeWindowDisplayed += GuiWndRef_OnBeforeWindowDisplayed;
        GuiWndRef.OnBeforeWindowClosed += GuiWndRef_OnBeforeWindowClosed;
    }

    class TransformContext
    {
        public Transform Transform;
        public Vector3 CachedLocalPos;
        public TransformContext() {}
        public TransformContext( Transform Transform, Vector3 CachedLocalPos )
        {
            this.Transform = Transform;
            this.CachedLocalPos = CachedLocalPos;
        }
    }

    /**
     * Слоями являются помеченные тегом GameObject'ы. Каждый слой смещается тем дальше, чем больше его номер.
     * mWindowLayers превращается в структуру вида:
     * 
     * Значение ключа (Layer Index):
     *      список всех игровых объектов (gameObject'ов) которые требуются для анимации.
     * 
     * Потом мы привязываем эти объекты к временному игровому объекту. Таким образом, все объекты наследуют трансформацию родителя.
     * Затем, когда анимация закончилась - мы привязываем объекты обратно к родителям и восстанавливаем их локальную позицию.
     * 
     */
    SortedDictionary<int, List<GameObject>> mWindowLayers = new SortedDictionary<int, List<GameObject>>();
    SortedDictionary<int, GameObject> mTempContainers = new SortedDictionary<int, GameObject>();
    Dictionary<GameObject, int> mTempContainerMarkers = new Dictionary<GameObject, int>();
    Dictionary<Transform, TransformContext> ChildToParentTransform = new Dictionary<Transform, TransformContext>();
    
    void FillWindowLayers()
    {
		mWindowLayers.Clear();
		mTempContainers.Clear();
        mTempContainerMarkers.Clear();
        ChildToParentTransform.Clear();
        {
            // Loop all sprites in window object and fill up window layers 
            Transform[] WindowTransforms = gameObject.GetComponentsInChildren<Transform>();
            foreach ( var Transform in WindowTransforms )
            {
                // Only objects that have a tk2d sprite on themselves or below take part; objects
                // without one are left in place.
                if ( Transform.gameObject.GetComponentInChildren<tk2dBaseSprite>() == null )
                    continue;

                int LayerIndex = 0;
                if ( Transform.gameObject.tag.StartsWith( "wnd_l" ) )
                {
                    // The digits after the "wnd_l" prefix are the layer number, so "wnd_l2" gives
                    // layer 2; a tag with no digits or non-digits after the prefix makes int.Parse
                    // throw.
                    LayerIndex = int.Parse( Transform.gameObject.tag.Substring( "wnd_l".Length, Transform.gameObject.tag.Length - "wnd_l".Length ) );
                    AddWindowLayerEntry( LayerIndex, Transform.gameObject );
                    {
                        // The original parent and local position are kept here so
                        // RestoreHierarchyForTempContainer can put the object back after the
                        // slide.
                        ChildToParentTransform.Add( Transform, new TransformContext( Transform.parent, Transform.localPosition ) );
                        // Converts the local position to world space before detaching, so the
                        // object stays where it is on screen once its parent becomes null.
                        Transform.position = Transform.parent.localToWorldMatrix.MultiplyPoint(Transform.localPosition);
                        Transform.parent = null;
                    }
                }
            }
        }
        // One temporary container per layer, created in ascending layer order because the
        // dictionary is sorted; all objects of a layer move together as children of it.
        foreach ( var layerIndex in mWindowLayers.Keys )
        {
            // Create a new layer
            GameObject Container = new GameObject ( "tempContainer_" + layerIndex.ToString() );
			Container.transform.parent = gameObject.transform;
		    mTempContainers.Add ( layerIndex, Container );
            // The marker is 1 while the container's tween runs and 0 when it is idle or finished;
            // the completion handlers count zeros to see when every layer is done.
            mTempContainerMarkers.Add ( Container, 0 );
            // Parent previous gameObjects
            List<GameObject> layerGameObjects = mWindowLayers [layerIndex];
	        for ( int i = 0; i < layerGameObjects.Count; ++i )
	        {
		        var go = layerGameObjects [i];
		        go.transform.parent = Container.transform;
	        }
        }
        
        // With no tagged layers the component disables itself, so a window without tags shows and
        // hides without any animation.
        this.enabled = mWindowLayers.Count > 0;
    }

    void AddWindowLayerEntry( int iLayer, GameObject go )
    {
        if ( !mWindowLayers.ContainsKey ( iLayer ) )
        {
            mWindowLayers.Add ( iLayer, new List<GameObject>() );
        }
        
        mWindowLayers [iLayer].Add ( go );
    }

    /// <summary>
    /// A show tween may still be running when closing starts, so it is stopped and its objects are
    /// put back first; otherwise FillWindowLayers would capture their mid-slide positions as the
    /// cached ones.
    /// </summary>
    void GuiWndRef_OnBeforeWindowClosed( GUIWindow Sender )
    {
        // Restore children states otherwise it wouldn't be cached correctly for future usage.
        foreach ( var container in mTempContainers.Values )
        {
            int containerStateMarker = mTempContainerMarkers[container];
            if ( containerStateMarker != 0 )
            {
                iTween.Stop(container);
                RestoreHierarchyForTempContainer(container);
            }
        }
        
        // Both handlers are unsubscribed, so this component animates only one show and one hide;
        // later opens of the same window are not animated by it.
        this.GuiWndRef.OnBeforeWindowClosed -= GuiWndRef_OnBeforeWindowClosed;
        this.GuiWndRef.OnBeforeWindowDisplayed -= GuiWndRef_OnBeforeWindowDisplayed;
        
        FillWindowLayers();
        HideWindow();
    }

    void GuiWndRef_OnBeforeWindowDisplayed( GUIWindow Sender ) 
    {
        FillWindowLayers();
        ShowWindow();
    }

    void ShowWindow()
    {
        Vector2 vUnit;
        // Calcuate the units
        vUnit = new Vector2( Camera.main.orthographicSize * Camera.main.aspect * 2,  Camera.main.orthographicSize * 2 );

        float fixedScrHeightUnits = 0.25f;

        Vector3 offsetFrom;
        offsetFrom = new Vector3();
        foreach (var index in mTempContainers.Keys)
        {
            GameObject go = mTempContainers[index];
            // Higher layers start further away: with the 0.25 step, layer 0 starts 1.25 screen
            // heights below its place and layer 2 starts 1.75 below, so deeper layers arrive later
            // and appear one after another.
            float offsetVal = fixedScrHeightUnits * (index + 1);
            offsetFrom.y = -vUnit.y * (1.0f + offsetVal);
            var TempContainerPosition = go.transform.position;
            go.transform.position += offsetFrom;
            mTempContainerMarkers[go] = 1;
            // The layer index is passed to the completion callback so it can find its container in
            // mTempContainers.
            iTween.MoveTo(go, iTween.Hash("position", TempContainerPosition, "time", SlideInTime, "islocal", false, "oncomplete", "ShowTempContainerComplete", "oncompletetarget", gameObject, "oncompleteparams", index, "easetype", iTween.EaseType.easeOutQuad, "looptype", iTween.LoopType.none));
        }
    }

    void RestoreHierarchyForTempContainer(GameObject Container)
    {
        Transform[] ContainerChildren = Container.GetComponentsInChildren<Transform>();
        foreach ( var ContainerTransform in ContainerChildren )
        {
            if ( ChildToParentTransform.ContainsKey( ContainerTransform ) )
            {
                TransformContext context = ChildToParentTransform[ContainerTransform];
                Transform parentTransform = context.Transform;
                ContainerTransform.parent = parentTransform;
                ContainerTransform.localPosition = context.CachedLocalPos;
            }
        }
    }

    void ShowTempContainerComplete( int Index )
    {
        GameObject container = mTempContainers[Index];
        mTempContainerMarkers[container] = 0;
        
        // Restore hierarchy
        RestoreHierarchyForTempContainer( container );

        int ContainersCompleted = 0;
        foreach(int value in mTempContainerMarkers.Values) ContainersCompleted += (value == 0) ? 1 : 0;
        if ( ContainersCompleted == mTempContainerMarkers.Count )
        {
            ShowWindowComplete();
        }
    }

    void ShowWindowComplete()
    {
        RaiseEvent_OnAnimateFinished();
    }
    
    void HideWindow()
    {
        Vector2 vUnit;
        // Calcuate the units
        vUnit = new Vector2( Camera.main.orthographicSize * Camera.main.aspect * 2,  Camera.main.orthographicSize * 2 );

        float fixedScrHeightUnits = 0.25f;
        Vector3 offsetFrom;
        offsetFrom = new Vector3();
        // Raises the window's wait counter for the whole hide when there are layers to animate;
        // HideWindowComplete lowers it again only after every layer has finished.
        if ( mTempContainers.Count > 0 )
            GuiWndRef.WaitObjectsCounter++;
        foreach (var index in mTempContainers.Keys)
        {
            GameObject go = mTempContainers[index];
            float offsetVal = fixedScrHeightUnits * (index + 1);
            // Mirrors ShowWindow: layers move upward off screen by the same per-layer distances.
            // The hierarchy is not restored afterwards, since the window is closing.
            offsetFrom.y = vUnit.y * (1.0f + offsetVal);
            Vector3 TempContainerPosition = go.transform.position + offsetFrom;
            mTempContainerMarkers[go] = 1;
            iTween.MoveTo(go, iTween.Hash("position", TempContainerPosition, "time", SlideOutTime, "islocal", false, "oncomplete", "HideTempContainerComplete", "oncompletetarget", gameObject, "oncompleteparams", index, "easetype", iTween.EaseType.easeInQuad, "looptype", iTween.LoopType.none));
        }
    }

    void HideTempContainerComplete( int Index )
    {
        GameObject container = mTempContainers[Index];
        mTempContainerMarkers[container] = 0;
        int ContainersCompleted = 0;
        foreach(int value in mTempContainerMarkers.Values) ContainersCompleted += (value == 0) ? 1 : 0;
        if ( ContainersCompleted == mTempContainerMarkers.Count )
        {
            HideWindowComplete();
        }
    }

    void HideWindowComplete()
    {
        GuiWndRef.WaitObjectsCounter--;
        RaiseEvent_OnAnimateFinished();
    }
}
