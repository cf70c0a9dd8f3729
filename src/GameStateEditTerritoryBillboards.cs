/*
 * A debug game state for dragging each territory's banner to a new position and saving the layout.
 * Activating it takes an object from the banner pool, loads stored positions, fills in missing
 * ones from territory centers, and shows a banner for every territory. A touch pans the camera
 * when Space is held at touch start. Otherwise it moves the banner while the touch stays on the
 * territory where it began, and releasing there saves. StartStopEdit toggles between this state
 * and the one active before it.
 */
using System;
using UnityEngine;


class GameStateEditTerritoryBillboards : GameState
{
  TerritoryBannerVisuals _visuals;
  Pool _factory = TerritoryBannerVisuals.CreatePool();
  TerritoryBannerInfo _data = new TerritoryBannerInfo();
  GameState _parent;
  GameObject _place;
  bool _spacePressed;
  /// <summary>
  /// int.MinValue means no territory is being dragged; it is restored at every touch end that was
  /// not a camera pan.
  /// </summary>
  int _activeTerritoryId = int.MinValue;

  static GameState _prevState;
  static GameStateEditTerritoryBillboards _current;

  void load()
  {
    _data.Load();
  }

  void save()
  {
    _data.Save();
  }

  void initializeData()
  {
    foreach (var kvp in dataCore.territories)
    {
      Vector2 pos;
      if (!_data.TryGetPosition(kvp.Key, out pos))
      {

        pos = kvp.Value.centerPos();
        // Territories without a stored position start at their rounded center. Math.Round rounds
        // halves to even, so (2.5, 3.5) becomes (2, 4).
        pos = new Vector2(((float)Math.Round(pos.x)), ((float)Math.Round(pos.y)));
        _data.SetupTerritory(kvp.Key, pos);

      }
    }
  }

  void createVisuals()
  {
    if (_visuals == null)
    {
      _visuals = new TerritoryBannerVisuals(_data, _factory);
    }
    _visuals.Clear();
    foreach (var kvp in dataCore.territories)
    {
      _visuals.Show(kvp.Key, true);
      _visuals.UpdateBanner(kvp.Key, true, TileTerritoryBannerState.UnavailableByLevel);
    }
  }

  protected override void Activate()
  {
    base.Activate();

    _place = _factory.Allocate();
    load();
    initializeData();
    createVisuals();
  }

  protected override void Deactivate()
  {
    _factory.Free(_place);

    _visuals.Clear();
    base.Deactivate();
  }

  public override void OnFixedUpdate()
  {
  }

  public override void OnTouchBegan(Vector2 touchPos)
  {
    _spacePressed = Input.GetKey(KeyCode.Space);
    if (!_spacePressed)
    {
      // start drag banner
      //Вычисляем точку клика в 3d пространстве
      _visuals.SetBannerPosFromScreenCoord(SceneControl.Instance.touchPosUV);
      var activeTerritory = TerritoryData.GetTerritoryFromScreen(SceneControl.Instance.touchPosUV);
      if (activeTerritory != null)
      {
        _activeTerritoryId = activeTerritory.id;
      }
    }
  }

  public override void OnTouchMoved(Vector2 touchPos)
  {
    if (_spacePressed)
    {
      sceneControl.MoveCamera();
    }
    else
    {
      var curTerritory = TerritoryData.GetTerritoryFromScreen(SceneControl.Instance.touchPosUV);
      // A drag that leaves its starting territory stops moving the banner until the touch returns
      // to that territory.
      if (curTerritory == null || curTerritory.id != _activeTerritoryId)
        return;

      _visuals.SetBannerPosFromScreenCoord(SceneControl.Instance.touchPosUV);
    }
  }

  public override void OnTouchEnded(Vector2 touchPos)
  {
    if (_spacePressed)
    {
      _spacePressed = false;
    }
    else
    {
      var curTerritory = TerritoryData.GetTerritoryFromScreen(SceneControl.Instance.touchPosUV);
      if (curTerritory != null && curTerritory.id == _activeTerritoryId)
      {
        _visuals.SetBannerPosFromScreenCoord(SceneControl.Instance.touchPosUV);
        save();
      }
      _activeTerritoryId = int.MinValue;
    }
  }

  [DebugMenu("Tools", "Toggle Billboard Edit Mode")]
  protected static void StartStopEdit()
  {
    if (GameState.active == null)
    {
      throw new InvalidOperationException("This action valid only when parent state already set.");
    }

    if (_current == null)
    {
      _current = new GameStateEditTerritoryBillboards();
    }

    if (GameState.active != _current)
    {
      _current._parent = GameState.active;
    }

    if (_prevState != null)
    {
      GameState.switchTo(_prevState);
      _current._parent = null;
      _prevState = null;
    }
    else
    {
      // The value returned by switchTo is kept in _prevState. The next call switches back to it
      // and clears it, so calls alternate between entering and leaving edit mode.
      _prevState = GameState.switchTo(_current);

    }
  }

}
