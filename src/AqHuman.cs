/*
 * A sprite walks along the walkable cells of the tile map, picks random turns at junctions,
 * animates by heading, shows a quest balloon and saves its motion state. Update passes each
 * frame's deltaTime to UpdateLegacy. UpdateLegacy advances the float Position, rounds it to the
 * grid cell positionInt, and asks DataCore.EmptySpaceForHuman about that cell and its four
 * neighbours to decide whether to keep going, turn, stop or jump to a random free cell. Turns
 * chosen by the walking logic go through ChangeDirection, which also refreshes the frame set,
 * mirroring, balloon scale and direction lights. InitAfterSpawn must run before the first Update,
 * because movement reads the dataCore and velocityMultiplier it sets.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

[RequireComponent(typeof(SpriteRenderer))]
[ExposedClass(DrawDefaultInspector = true)]
public class AqHuman : AqMonoBehaivourWithCustomInspector, ITileSprite, ITileObject, QuadTreeLib.IHasRect
{
    /// <summary>
    /// Frames for facing down and up. Left and right facing come from mirroring the X scale, not
    /// from separate frames.
    /// </summary>
    [SerializeField] protected Sprite[] mAnimationSpritesDown;
    [SerializeField] protected Sprite[] mAnimationSpritesUp;
    /// <summary>
    /// These objects' renderers are on only while the matching frame set is active and the human is
    /// visible; see UpdateLights.
    /// </summary>
    [SerializeField] protected GameObject lightsDown;
    [SerializeField] protected GameObject lightsUp;
    
    SpriteRenderer mSpriteRenderer;
    /// <summary>
    /// Index 0 holds the up frames and 1 the down frames. mAnimArrayIndex selects one of them and
    /// mAnimFrameIndex is the frame within it.
    /// </summary>
    AnimSpriteArray[] mAnimSprites;
    int mAnimArrayIndex, mAnimFrameIndex;

    /// <summary>
    /// Read once in AwakeAnimation, so changing it later does not reschedule the already started
    /// invoke.
    /// </summary>
    [SerializeField] [Range(0, 30)] public float mFps = 1f;

    struct AnimSpriteArray
    {
        public Sprite[] Array;
    }

    /// <summary>
    /// Screen-facing names for grid motion: +x is DownRight, -x is UpLeft, +y is DownLeft and -y is
    /// UpRight (see DirectionByVelocity).
    /// </summary>
    enum HumanDirection : byte
    {
        DownLeft, DownRight, UpLeft, UpRight, Stop
    }

    private static readonly Vector3 sFlipByXScale = new Vector3(-1, 1, 1);

    private const int MAX_DIRECTIONS_COUNT = 4;
    /// <summary>
    /// Scratch buffer shared by all instances, filled by FindPossibleDirections just before
    /// ChangeDirection reads it. Four slots are enough because the way straight back is excluded
    /// and only the current heading is doubled. Example: moving +x with all neighbours open gives
    /// right, right, up, down.
    /// </summary>
    private static int nPosibleDirections;
    private static Vector2[] directions = new Vector2[MAX_DIRECTIONS_COUNT];
    /// <summary>
    /// Grid cell under the human, kept as the rounding of the float position; every walkability
    /// check uses it.
    /// </summary>
    private Vector2dInt positionInt;
    private float timeFromProcessing;
    private DataCore dataCore;

    private static Vector2 DIRECTION_RIGHT = new Vector2(1, 0);
    private static Vector2 DIRECTION_LEFT = new Vector2(-1, 0);
    private static Vector2 DIRECTION_UP = new Vector2(0, 1);
    private static Vector2 DIRECTION_BOTTOM = new Vector2(0, -1);
    /// <summary>
    /// Speed in cells per second. Direction vectors have unit length, so the velocity magnitude
    /// equals this value.
    /// </summary>
    private float velocityMultiplier = 1f;
    private float px, py;
    private IQuest quest;
    /// <summary>
    /// Set when no free cell exists anywhere. UpdateLegacy then skips movement and only retries the
    /// jump.
    /// </summary>
    private bool bWalkingStoppedFlag;
    private int walkingStoppedRefreshCounter;
    private string mName;
    private Vector2 velocity = Vector2.zero;
    private HumanBaloon mBaloon = new HumanBaloon();
    /// <summary>
    /// Per-instance shift applied only when converting to world space. Humans on the same cell are
    /// drawn apart, while grid logic keeps using the unshifted Position.
    /// </summary>
    private Vector2 offset = Vector2.zero;
    protected TileLayer layer;
    [SerializeField][HideInInspector] private AqHumanSharedData mSharedData;
    private Vector2 mPosition = Vector2.zero;
    private ALNOMEX.BoundPoly2dSet mPolygonalBounds;
    private bool mVisible = true;

    [SerializeField][HideInInspector] protected Vector2dInt mSize = new Vector2dInt(1,1);

    public class Factory
    {
        /// <summary>
        /// The manager spawns the object first; Position is set afterwards, which places its
        /// transform.
        /// </summary>
        internal static AqHuman Construct(string name, Vector2 position)
        {
            AqHuman human = AqHumansManager.Instance.SpawnHuman(name);
            human.Position = position;
            return human;
        }    
    }

    /// <summary>
    /// If mFps is near zero, the frame advance runs once after 0.1 s and the sprite stays static.
    /// Otherwise it repeats every 1/mFps seconds; for example, mFps 4 gives a frame every 0.25 s.
    /// The method is named by a string, so renaming ProcessAnimationFrame means updating these
    /// calls.
    /// </summary>
    void AwakeAnimation()
    {
        mSpriteRenderer = GetComponent<SpriteRenderer>();
        mAnimSprites = new AnimSpriteArray[2];
        mAnimSprites[0] = new AnimSpriteArray { Array = mAnimationSpritesUp };
        mAnimSprites[1] = new AnimSpriteArray { Array = mAnimationSpritesDown };
        if (mFps < float.Epsilon)
        {
            Invoke("ProcessAnimationFrame", 0.1f);
        }
        else
        {
            float delay = 1f / mFps;
            InvokeRepeating("ProcessAnimationFrame", delay, delay);
        }
    }

    public void Update()
    {
        UpdateLegacy(Time.deltaTime);
    }



    void ProcessAnimationFrame()
    {
        // Wraps to frame 0 past the end of the active array.
        if (++mAnimFrameIndex >= mAnimSprites[mAnimArrayIndex].Array.Length)
        {
            mAnimFrameIndex = 0;
        }
        mSpriteRenderer.sprite = mAnimSprites[mAnimArrayIndex].Array[mAnimFrameIndex];
    }

    /// <summary>
    /// Picks the up or down frame set and a mirror scale from the current heading; a stopped human
    /// gets a random set and facing. The start frame is randomized before ProcessAnimationFrame
    /// steps one past it, so humans do not animate in lockstep.
    /// </summary>
    private void SwitchCreatureSprites()
    {
        HumanDirection direction = DirectionByVelocity();

        int arrayId = -1;
        Vector3 mirror = Vector3.zero;
        switch (direction)
        {
            case HumanDirection.DownLeft:
                arrayId = 1;
                mirror = Vector3.one;
                break;
            case HumanDirection.DownRight:
                arrayId = 1;
                mirror = sFlipByXScale;
                break;
            case HumanDirection.UpLeft:
                arrayId = 0;
                mirror = sFlipByXScale;
                break;
            case HumanDirection.UpRight:
                arrayId = 0;
                mirror = Vector3.one;
                break;
            case HumanDirection.Stop:
                arrayId = Random.Range(0, 2);
                mirror = Random.value > 0.5f ? Vector3.one : sFlipByXScale;
                break;
        }
        mAnimArrayIndex = arrayId;
        transform.localScale = mirror;
        // The balloon is a child, so giving it the same mirror cancels the parent's flip: -1 times
        // -1 keeps it unflipped.
        if (mBaloon.transform != null)
        {
            mBaloon.transform.localScale = mirror;
        }
        mAnimFrameIndex = Random.Range(0, mAnimSprites[mAnimArrayIndex].Array.Length);
        ProcessAnimationFrame();

        UpdateLights();
    }

    /// <summary>
    /// Enables the light group that matches the active frame set (1 is down, 0 is up) and disables
    /// the other. includeInactive is true, so renderers under inactive children are switched too. A
    /// hidden human gets both groups off.
    /// </summary>
    void UpdateLights()
    {
        if (lightsDown != null)
        {
            Renderer[] children = lightsDown.GetComponentsInChildren<Renderer>(true);
            for (int i=0;i<children.Length;++i)
            {
                children[i].enabled = (this.mAnimArrayIndex == 1 && this.mVisible);
            }
        }

        if (lightsUp != null)
        {
            Renderer[] children = lightsUp.GetComponentsInChildren<Renderer>(true);
            for (int i=0;i<children.Length;++i)
            {
                children[i].enabled = (this.mAnimArrayIndex == 0 && this.mVisible);
            }
        }
    }

    public IQuest Quest
    {
        get { return this.quest; }
        set
        {
            // Null only deactivates the balloon. Setting a quest rebuilds it through Setup, which
            // destroys the old one first.
            this.quest = value;
            if (this.quest == null)
            {
                HideBalloon();
            }
            else
            {
                MakeBalloon();
            }
        }
    }

    public Vector2 Position
    {
        get { return mPosition; }
        // Rounds to the cell, for example (2.6, 3.4) gives (3, 3). Halves round to even, so 2.5
        // gives 2. The world point uses Position plus offset on the humans layer, shifted by
        // -0.0001 on z.
        set
        {
            mPosition = value;
            positionInt.x = Mathf.RoundToInt(value.x);
            positionInt.y = Mathf.RoundToInt(value.y);
            Vector3 worldPosition = AqGameMap.GameMapToWorld(DataCore.Layer.HUMANS, mPosition + offset);
            transform.position = worldPosition + new Vector3(0, 0, -0.0001f);
        }
    }

    public string Name { get { return mName; } }

    public virtual void SetLayer(TileLayer layer)
    {
        this.layer = layer;
    }

    protected void PostCreate(Vector2 position)
    {
        Position = position;
        positionInt = new Vector2dInt(Mathf.RoundToInt(Position.x), Mathf.RoundToInt(Position.y));
    }

    /// <summary>
    /// Re-places the transform from the restored Position and picks sprites from the restored
    /// velocity.
    /// </summary>
    public void PostLoad()
    {
        PostCreate(Position);
        SwitchCreatureSprites();
    }


    #region saveload

    /// <summary>
    /// Writes a header (tile type, layer type, name, position, fence), then a constant false flag
    /// and the motion fields. TileHumanData.Load reads everything after the fence, so both sides
    /// must keep the same order and types. layer must have been set through SetLayer.
    /// </summary>
    public bool Save(IStateWriteFlow flow)
    {
        BinaryWriter writer = flow.writer;
        writer.Write((byte)TileType);
        writer.Write((byte)layer.LayerType);
        writer.Write(mName);
        writer.WriteVector2(Position);
        writer.WriteFence();

        writer.Write(false);

        writer.Write(timeFromProcessing);
        writer.Write(velocityMultiplier);
        writer.WriteVector2(velocity);
        return true;
    }

    /// <summary>
    /// Holds loaded motion values until ApplyData copies them onto a live human. The boolean is
    /// read and discarded to stay aligned with the false that Save writes.
    /// </summary>
    class TileHumanData : ITileData
    {
        public float timeFromProcessing;
        public float velocityMultiplier;
        public Vector2 velocity;

        public void Load(IStateLoadContext context)
        {
            BinaryReader reader = context.reader;
            reader.ReadBoolean();
            timeFromProcessing = reader.ReadSingle();
            velocityMultiplier = reader.ReadSingle();
            velocity = reader.ReadVector2();
        }
    }

    public ITileData LoadData(IStateLoadContext context)
    {
        TileHumanData data = new TileHumanData();
        data.Load(context);
        return data;
    }

    public void ApplyData(ITileData obj)
    {
        // The cast throws InvalidCastException for data of another tile type. Sprites are not
        // refreshed here; PostLoad does that.
        TileHumanData data = (TileHumanData)obj;
        timeFromProcessing = data.timeFromProcessing;
        velocityMultiplier = data.velocityMultiplier;
        velocity = data.velocity;
    }

    #endregion //saveload

    /// <summary>
    /// Scans every map cell, collects those a human may stand on and teleports to a random one.
    /// Returns false when there are none, and the caller then stops walking. The cost grows with
    /// MAP_WIDTH times MAP_HEIGHT.
    /// </summary>
    bool JumpToFreeCell()
    {
        List<Vector2dInt> freeCells = new List<Vector2dInt>();
        for (int x = 0; x < AqGameMap.MAP_WIDTH; ++x)
            for (int y = 0; y < AqGameMap.MAP_HEIGHT; ++y)
            {
                if (dataCore.EmptySpaceForHuman(x, y))
                {
                    freeCells.Add(new Vector2dInt(x, y));
                }
            }

        // choose random cell
        freeCells.TryGetRandomElement(out positionInt);
        Position = new Vector2(positionInt.x, positionInt.y);

        return freeCells.Count > 0;
    }

    bool HumanCanStandOn(Vector2dInt cell)
    {
        return dataCore.EmptySpaceForHuman(cell.x, cell.y);
    }

    /// <summary>
    /// Branch order per frame: stopped retry, step, blocked cell, dead-end road, junction check
    /// near a cell centre, and otherwise a look-ahead. Each branch returns or ends the frame, so
    /// the heading changes at most once per frame.
    /// </summary>
    void UpdateLegacy(float deltaTime)
    {
        if (bWalkingStoppedFlag)
        {
            // The counter rises once per frame, so the jump is retried on every 101st frame.
            if (++walkingStoppedRefreshCounter > 100)
            {
                walkingStoppedRefreshCounter = 0;
                if (JumpToFreeCell())
                {
                    bWalkingStoppedFlag = false;
                }
            }
            return;
        }

        // next position
        px = Position.x + deltaTime * velocity.x;
        // Example: position (4.0, 2.98), velocity (0, 1.5) and deltaTime 0.02 give (4.0, 3.01),
        // which rounds to cell (4, 3).
        py = Position.y + deltaTime * velocity.y;

        positionInt.x = Mathf.RoundToInt(px);
        positionInt.y = Mathf.RoundToInt(py);

        // Committed before the walkability check, so a step into a blocked cell is already applied
        // when that branch runs.
        Position = new Vector2(px, py);

        // Rounding the committed Position again gives the cell just tested. In that case the human
        // jumps to a random free cell and takes a new heading there, or sets the stopped flag if
        // the map has no free cell.
        if (!dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y))
        {
            timeFromProcessing = Time.time;
            // inside building
            positionInt.x = Mathf.RoundToInt(Position.x);
            positionInt.y = Mathf.RoundToInt(Position.y);

            // change direction
            if (!HumanCanStandOn(positionInt))
            {
                if (!JumpToFreeCell())
                {
                    bWalkingStoppedFlag = true;
                    return;
                }
            }

            ChangeDirection();

            return;
        }

        // A walkable cell with no walkable neighbour: the human snaps to its centre and stands
        // still. This branch keeps matching while the surroundings stay the same.
        if (StandOnSingleRoadCell())
        {
            // single road
            Position = (Vector2)positionInt;
            velocity = Vector2.zero;
            return;
        }

        // The tolerance is half of one frame's travel. With deltaTime 0.02 and multiplier 1.5 the
        // window is ±0.015 while a frame moves 0.03, so the human is inside it for about one frame
        // per cell centre.
        if (AllowCrossRoadCheck(deltaTime * velocityMultiplier / 2f))
        {
            timeFromProcessing = Time.time;

            // A stopped human always picks a heading here. A moving one turns only where
            // CrossRoadTest finds a side exit.
            if (velocity == Vector2.zero || CrossRoadTest())
            {
                ChangeDirection();

                // move to exact road cell
                // X road
                if (velocity.x == 0)
                {
                    px = positionInt.x;
                }
                else // Y road
                    if (velocity.y == 0)
                    {
                        py = positionInt.y;
                    }
            }
        }
        else
        {
            // Between cell centres, continuing is fine while the next cell ahead is walkable or
            // the centre is not yet passed. Example: moving +y in cell (3, 5) at y = 5.2 with (3,
            // 6) closed fails the test, so ChangeDirection runs.
            bool bIsOk = false; // transition to other direction is ok

            switch (DirectionByVelocity())
            {
                case HumanDirection.DownLeft: bIsOk = dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y + 1) || (Position.y <= positionInt.y); break;
                case HumanDirection.DownRight: bIsOk = dataCore.EmptySpaceForHuman(positionInt.x + 1, positionInt.y) || (Position.x <= positionInt.x); break;
                case HumanDirection.UpLeft: bIsOk = dataCore.EmptySpaceForHuman(positionInt.x - 1, positionInt.y) || (Position.x >= positionInt.x); break;
                case HumanDirection.UpRight: bIsOk = dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y - 1) || (Position.y >= positionInt.y); break;
            }

            if (!bIsOk)
            {
                // в противном случае начинаем движение по выбранному направлению
                ChangeDirection();
            }
        }
    }

    private bool StandOnSingleRoadCell()
    {
        // Diagonal cells are not checked.
        return
            dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y) &&
            !(
            dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y + 1) ||
            dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y - 1) ||
            dataCore.EmptySpaceForHuman(positionInt.x + 1, positionInt.y) ||
            dataCore.EmptySpaceForHuman(positionInt.x - 1, positionInt.y));
    }

    /// <summary>
    /// Picks a random entry from the candidate list. The current heading is listed twice, so with
    /// one side exit while moving +x the odds are about 2/3 straight and 1/3 turn. With no
    /// candidates the velocity is reversed, which leaves a stopped human at zero. Sprites are
    /// refreshed in both cases.
    /// </summary>
    public void ChangeDirection()
    {
        // choose other direction
        FindPossibleDirections();

        if (nPosibleDirections > 0)
        {
            int dirIndex = Mathf.FloorToInt(Random.value * nPosibleDirections);
            velocity.x = directions[dirIndex].x * velocityMultiplier;
            velocity.y = directions[dirIndex].y * velocityMultiplier;
        }
        else
        {
            velocity.x *= -1;
            velocity.y *= -1;
        }
        SwitchCreatureSprites();
    }

    /// <summary>
    /// Tests the scene touch position against the balloon back sprite's renderer bounds, using the
    /// bounds' own centre z so only x and y decide. Requires a balloon built by Setup, since sprite
    /// is null before that.
    /// </summary>
    public bool TouchInBalloon()
    {
        Bounds bounds = mBaloon.sprite.GetComponent<Renderer>().bounds;
        return bounds.Contains(new Vector3(SceneControl.Instance.touchPosUV.x, SceneControl.Instance.touchPosUV.y, mBaloon.sprite.GetComponent<Renderer>().bounds.center.z));
    }

    public void HideBalloon()
    {
        if (mBaloon != null && mBaloon.transform != null)
        {
            mBaloon.transform.gameObject.SetActive(false);
        }

    }

    public void MakeBalloon()
    {
        if (quest == null)
        {
            return;
        }

        mBaloon.Setup(quest);
        mBaloon.transform.parent = transform;

        // Centres the balloon half its own height above the top of the shared bounds. Example:
        // bounds centre y 0.5 and height 1 with a 0.4-high balloon give local y 1.2.
        float y = SharedData.Bounds.center.y + SharedData.Bounds.size.y / 2f + mBaloon.sprite.GetBounds().size.y / 2f;
        mBaloon.transform.localPosition = new Vector3(0f, y, -0.01f);
    }

    private bool AllowCrossRoadCheck(float delta)
    {
        return velocity == Vector2.zero ||
            (Mathf.Abs(Position.x - positionInt.x) < delta && Mathf.Abs(Position.y - positionInt.y) < delta);
    }

    /// <summary>
    /// Looks only for side exits, the neighbours perpendicular to the axis of travel. x is checked
    /// first, and zero velocity returns false.
    /// </summary>
    private bool CrossRoadTest()
    {
        if (velocity.x != 0)
        {
            if (dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y + 1) ||
                dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y - 1))
            {
                return true;
            }
        }
        else if (velocity.y != 0)
        {
            if (dataCore.EmptySpaceForHuman(positionInt.x + 1, positionInt.y) ||
                dataCore.EmptySpaceForHuman(positionInt.x - 1, positionInt.y))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// x is checked before y, so a diagonal velocity such as (1, 1) counts as DownRight.
    /// </summary>
    private HumanDirection DirectionByVelocity()
    {
        if (velocity.x > 0) return HumanDirection.DownRight;
        if (velocity.x < 0) return HumanDirection.UpLeft;
        if (velocity.y > 0) return HumanDirection.DownLeft;
        if (velocity.y < 0) return HumanDirection.UpRight;
        return HumanDirection.Stop;
    }

    /// <summary>
    /// Lists the open neighbours except the one straight back and adds the current heading a second
    /// time when that way is open. A stopped human gets each open neighbour once.
    /// </summary>
    private void FindPossibleDirections()
    {
        HumanDirection direction = DirectionByVelocity();
        nPosibleDirections = 0;

        if (dataCore.EmptySpaceForHuman(positionInt.x + 1, positionInt.y) && direction != HumanDirection.UpLeft)
        {
            directions[nPosibleDirections++] = DIRECTION_RIGHT;
            if (direction == HumanDirection.DownRight)
            {
                directions[nPosibleDirections++] = DIRECTION_RIGHT;
            }
        }

        if (dataCore.EmptySpaceForHuman(positionInt.x - 1, positionInt.y) && direction != HumanDirection.DownRight)
        {
            directions[nPosibleDirections++] = DIRECTION_LEFT;
            if (direction == HumanDirection.UpLeft)
            {
                directions[nPosibleDirections++] = DIRECTION_LEFT;
            }
        }

        if (dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y + 1) && direction != HumanDirection.UpRight)
        {
            directions[nPosibleDirections++] = DIRECTION_UP;
            if (direction == HumanDirection.DownLeft)
            {
                directions[nPosibleDirections++] = DIRECTION_UP;
            }
        }

        if (dataCore.EmptySpaceForHuman(positionInt.x, positionInt.y - 1) && direction != HumanDirection.DownLeft)
        {
            directions[nPosibleDirections++] = DIRECTION_BOTTOM;
            if (direction == HumanDirection.UpRight)
            {
                directions[nPosibleDirections++] = DIRECTION_BOTTOM;
            }
        }
    }


    /// <summary>
    /// Owns a back sprite with an optional quest icon as its child. After Setup, sprite and
    /// transform both refer to the back sprite; after Clear they are null.
    /// </summary>
    class HumanBaloon
    {
        Transform mBaloonTransform;

        tk2dSprite mSprite;
        public tk2dSprite sprite
        {
            get { return mSprite; }
        }
        
        public Transform transform { get { return mBaloonTransform; } }

        /// <summary>
        /// Chooses the icon from the type of the first task. Returns null for ordinary quests,
        /// quests without tasks and unlisted types, so Setup falls back to quest.image.
        /// </summary>
        static string GetMiniquestImageName(IQuest quest)
        {
            if (!quest.isMiniQuest)
            {
                return null;
            }

            if (quest.tasks.Count == 0)
            {
                return null;
            }

            switch (quest.tasks[0].type)
            {
            case TaskData.eTaskType.miniQuestMakeProfitFromBusiness:
                return "bh_build";
            case TaskData.eTaskType.miniQuestReachMaxHappiness:
                return "smile_coll_max_q";
            case TaskData.eTaskType.miniQuestReachAnyHappiness:
                return "smile_coll_q";
            case TaskData.eTaskType.miniQuestReachAndSellProduct:
            case TaskData.eTaskType.miniQuestUseUnusedProduction:
                return "bh_sell_product";
            case TaskData.eTaskType.miniQuestUpgradeHouse:
                return "upgrade_house_q";
            case TaskData.eTaskType.miniQuestClickToComplete:
                return "find_rifma";
            case TaskData.eTaskType.miniQuestCollectFlower:
                return "uberi-tsvety_q";
            case TaskData.eTaskType.miniQuestDestroyGarbage:
                return "uberi-musor_q";
            default:
                return null;
            }
        }

        static string GetOrdinaryQuestImageName(IQuest quest)
        {
        if (quest.isMiniQuest)
        {
            return null;
        }

        // Returns the attention image while the quest is hidden or new, or when its image is empty
        // or not a known sprite (with a warning); otherwise the plain back image.
        if (!quest.visible || quest.state == QuestManager.eState.NEW)
        {
        return "bh_attention";
        }

        if (quest.image.IsNullOrEmpty() || !Render.ContainsStrite(quest.image))
        {
            ALNOMEX.Log.Warning("Sprite '{0}' not found.", quest.image);
            return "bh_attention";
        }
        return "bh";
    }

        static void FixSpriteScaleBasedOnBack(
            tk2dBaseSprite sprite, tk2dBaseSprite backSprite,
            float maxPercentX, float maxPercentY)
    {
            // Limits the icon to a fraction of the back sprite's rendered size.
            FixSpriteScaleByValue(sprite, backSprite.GetComponent<Renderer>().bounds.size.x * maxPercentX, backSprite.GetComponent<Renderer>().bounds.size.y * maxPercentY);
        }

        static void FixSpriteScaleByValue(
            tk2dBaseSprite sprite,
            float maxSizeX, float maxSizeY)
        {
            // Scale is reset before measuring because renderer bounds include the current scale.
            // The icon is then shrunk uniformly to fit both limits and never enlarged. Example: a
            // 2 × 0.5 icon within 1.3 × 0.65 gets min(1, 0.65, 1.3) = 0.65.
            sprite.scale = Vector3.one;
            Bounds bounds = sprite.GetComponent<Renderer>().bounds;

        float scale = Mathf.Min(1f, Mathf.Min(maxSizeX / bounds.size.x, maxSizeY / bounds.size.y));
            sprite.scale = new Vector3(scale, scale, 1f);
        }

        public void Setup(IQuest quest)
        {
        // Clear runs first, so repeated calls replace the balloon instead of stacking them. Mini
        // quests use their own visible flag, other quests count as visible once past NEW. A hidden
        // quest shows only the attention back sprite.
        Clear();
        bool questVisible = quest.isMiniQuest ? quest.visible : (quest.state != QuestManager.eState.NEW);
        string miniquestImageName = GetMiniquestImageName(quest);
        string backImageName = questVisible ? (quest.IsComplete() ? "bh_done" : "bh") : "bh_attention";

        tk2dSprite backSprite = Render.MakeSpriteForImageName(backImageName);
        mSprite = backSprite;

        if (questVisible)
        {
            string questImageName = (miniquestImageName ?? quest.image);
            if (questImageName.IsNullOrEmpty())
            {
                questImageName = "bh_attention";
            }

            tk2dSprite questImageSprite = Render.MakeSpriteForImageName(questImageName);
            questImageSprite.gameObject.SetActive(true);
            questImageSprite.transform.parent = backSprite.transform;

            questImageSprite.transform.localPosition = new Vector3(0, 0.02f, -0.001f);

            FixSpriteScaleBasedOnBack(questImageSprite, backSprite, 0.65f, 0.65f);
        }

        backSprite.gameObject.SetActive(true);
        mBaloonTransform = backSprite.transform;
    }

        /// <summary>
        /// DestroyImmediate removes the old balloon at once rather than at frame end, so the next
        /// Setup never overlaps it. Unity's bool check also treats a destroyed transform as absent.
        /// </summary>
        internal void Clear()
    {
        mSprite = null;
        if (mBaloonTransform)
        {
            Object.DestroyImmediate(mBaloonTransform.gameObject);
                mBaloonTransform = null;
        }
    }
    }


    #region HumanProperties

    /// <summary>
    /// Members in this region meet the tile interfaces with constants, no-ops or
    /// NotSupportedException, so humans cannot be asked for the throwing ones.
    /// </summary>
    public UnityEngine.Bounds Bounds
    {
        get { throw new System.NotSupportedException(); }
    }
    public BuildingData BuildData { get { return null; } set { } }
    public BuildingTypeEnum BuildType { get { return BuildingTypeEnum.HUMAN; } }

    public int Level { get { return 0; } }
    public int MaxLevel { get { return 0; } }

    public void Destroy()
    {
        GameObject go = gameObject;
        mBaloon.Clear();

        DataCore.Instance.RemoveTile(this);
        // This call binds to UnityEngine.Object.Destroy, not to this method, because it takes an
        // argument. The balloon and the DataCore tile entry are removed first.
        Destroy(go);
    }

    public void ClearSprites()
    {}

    public void DebugDraw_BoundPoly()
    {
        mPolygonalBounds.DebugDraw(Color.red);
    }

    public bool IsSelected { get { return false; } set { } }
    public bool IsLiftedUp { get { return false; } set { } }

    public bool HitTest(Vector2 screenPoint)
    {
        // Relies on the polygon set that InitAfterSpawn copies and binds to this transform.
        return mPolygonalBounds.IsPointInside(screenPoint);
    }

    public Rect RectSimple { get { throw new System.NotSupportedException(); } }

    public void Rotate ()
    {
        throw new System.NotSupportedException();
    }
    public bool Rotated
    {
        get { throw new System.NotSupportedException(); }
    }

    public void SetAlpha(float a)
    {
        throw new System.NotSupportedException();
    }

    public void SetColor(Color color)
    {
        throw new System.NotSupportedException();
    }

    Transform ITileSprite.Transform
    {
        get { return transform; }
    }

    public bool Visible
    {
        get { return mVisible; }
        set
        {
            mVisible = value;
            // Only renderers on active objects are touched, so a deactivated balloon stays as it
            // is. UpdateLights then re-derives the light renderers from the heading and the new
            // flag.
            Renderer[] rendererComponents = gameObject.GetComponentsInChildren<Renderer>();
            for (int i=0, count = rendererComponents.Length; i<count;++i)
            {
                Renderer renderer = rendererComponents[i];
                if (renderer.gameObject.activeSelf)
                {
                    renderer.enabled = mVisible;
                }
            }

            UpdateLights();
        }
    }

    public bool IsFlower { get { return false; } }
    public bool IsGarbage { get { return false; } }

    public bool IsRoad { get { return false; } }

    public Vector2 Size
    {
        get { return (Vector2)mSize; }
        set { mSize = (Vector2dInt)value; }
    }

    /// <summary>
    /// Anchored at the unshifted grid Position, with the size in cells.
    /// </summary>
    public Rect Rectangle { get { return new Rect(Position, (Vector2)mSize); }}


    public TileObject.eTileObjectType TileType
    {
        get { return TileObject.eTileObjectType.Human; }
    }

    #endregion //HumanProperties

    public void InitSprites()
    {}

    [ExposedProperty] public AqHumanSharedData SharedData
    {
        get { return mSharedData; }
        set { mSharedData = value; }
    }

    /// <summary>
    /// Samples the shared curve at a random time between its first and last keys to get the speed.
    /// An empty curve gives speed 0, and since ChangeDirection scales unit vectors by it, such a
    /// human never walks. Each instance gets its own copy of the polygon bounds. The offset is 0.1
    /// plus up to 0.3 in any direction, so each component lies between -0.2 and 0.4.
    /// </summary>
    public void InitAfterSpawn(string name)
    {
        dataCore = DataCore.Instance;
        mName = name;

        AnimationCurve velocityDependsOnDistance = SharedData.VelocityMultiplierCurve;
        float velocityMultiplier = 0f;
        if (velocityDependsOnDistance.length > 0)
        {
            velocityMultiplier = velocityDependsOnDistance.Evaluate(
                UnityEngine.Random.Range(velocityDependsOnDistance[0].time, velocityDependsOnDistance[velocityDependsOnDistance.length - 1].time));
        }
        this.velocityMultiplier = velocityMultiplier;

        // copy bounds from shared data        
        mPolygonalBounds = ALNOMEX.BoundPoly2dSet.CopyFrom(SharedData.PolygonalBounds);
        mPolygonalBounds.RuntimeInit(transform);

        this.offset = Vector2.one * 0.1f + UnityEngine.Random.insideUnitCircle * 0.3f;
    }

    private void Awake()
    {
        AwakeAnimation();
    }

    public bool canHandleQuest
    {
        // Without shared data any human may take a quest; otherwise every bit of HumanFlag must be
        // set in its type.
        get
        {
            if (mSharedData == null)
            {
                return true;
            }

            return (mSharedData.AqHumanType & AqHumanTypeEnum.HumanFlag) == AqHumanTypeEnum.HumanFlag;
        }
    }
}

/// <summary>
/// Asset shared by all humans of one type: speed curve, unlock level, type flags, polygon hit area,
/// and the bounds that place the balloon. ScriptableObjects come from CreateInstance, which Create
/// uses and also names the asset.
/// </summary>
[System.Serializable]
public class AqHumanSharedData : ScriptableObject
{
    [SerializeField] private AnimationCurve mVelocityMultiplierCurve;
    [SerializeField] protected int mAvailableFromGameLevel = 1;
    [SerializeField] protected AqHumanTypeEnum mAqHumanType = AqHumanTypeEnum.AnyFlag;

    [SerializeField] private ALNOMEX.BoundPoly2dSet mPolygonalBounds = new ALNOMEX.BoundPoly2dSet();
    [SerializeField] private Bounds mBounds = new Bounds();

    private AqHumanSharedData(){}

    public static AqHumanSharedData Create()
    {
        AqHumanSharedData ashd = ScriptableObject.CreateInstance<AqHumanSharedData>();
        ashd.name = "SharedData";
        return ashd;
    }

    [ExposedProperty] public int AvailableFromGameLevel { get { return mAvailableFromGameLevel; } }
    [ExposedProperty] public AqHumanTypeEnum AqHumanType { get { return mAqHumanType; } }
	[ExposedProperty] public AnimationCurve VelocityMultiplierCurve { get { return mVelocityMultiplierCurve; } }


    public ALNOMEX.BoundPoly2dSet PolygonalBounds { get { return mPolygonalBounds; } }
    public Bounds Bounds { get { return mBounds; } }
}

/// <summary>
/// Equality compares Coins and Rubies, but == is not overloaded and still compares references. The
/// XOR hash keeps equal prices equal yet collides often; for example, 1/1 and 0/0 both hash to 0.
/// </summary>
[System.Serializable]
public class AqPrice
{
    public int Coins;
    public int Rubies;

    public static readonly AqPrice Zero = new AqPrice { Coins=0,Rubies=0};

    #region cmp
    public override bool Equals(object obj)
    {
        AqPrice other = obj as AqPrice;
        if (other == null)
        {
            return false;
        }
        return (other.Coins == this.Coins) && (other.Rubies == this.Rubies);
    }

    public bool Equals(AqPrice other)
    {
        if (other == null)
        {
            return false;
        }
        return (other.Coins == this.Coins) && (other.Rubies == this.Rubies);
    }

    public override int GetHashCode()
    {
        return Coins.GetHashCode() ^ Rubies.GetHashCode();
    }
    #endregion
}

/// <summary>
/// Only value is serialized. elementsList is runtime-only and starts empty on every new or
/// deserialized instance.
/// </summary>
[System.Serializable]
public class StringFromList
{
    public string value = string.Empty;
    [System.NonSerialized]
    public List<string> elementsList = new List<string>();
}
