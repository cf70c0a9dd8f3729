/*
 * Gives menu items lazy access to a CCMenu and the GameObject that owns it. The first read of
 * either protected property fills both fields together. It prefers CCMenuControl's instance, then
 * SceneControl's, and otherwise creates a new CCMenu and an empty GameObject. Later reads return
 * the cached pair.
 */
using UnityEngine;


public class CCMenuItem : MonoBehaviour
{
    private CCMenu _menu;
    private GameObject _menuGameObject;

    //---------------------------------------------------
    private void CheckInited()
    {
        // Only _menu is checked, so every branch assigns both fields together to keep the pair
        // consistent.
        if(_menu == null)
        {
            var menuControl = CCMenuControl.instance;
            if(menuControl != null)
            {
                _menu = menuControl.menu;
                _menuGameObject = menuControl.gameObject;
            }
            else if(SceneControl.Instance != null)
            {
                _menu = SceneControl.Instance.menu;
                _menuGameObject = SceneControl.Instance.gameObject;
            }
            else
            {
                // This fallback pair is created per item on first access and is not shared with
                // other items.
                _menu = new CCMenu();
                _menuGameObject = new GameObject();
            }
        }
    }    
    //---------------------------------------------------
    protected CCMenu menu
    {
        get 
        {
            CheckInited();
            return _menu;
        }
    }
    
    //---------------------------------------------------  
    protected GameObject menuGameObject
    {
        get 
        {
            CheckInited();
            return _menuGameObject;
        }
    }
    
    //---------------------------------------------------
    public const float texelSize = 0.00325f;
}
