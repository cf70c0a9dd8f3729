/*
 * Drives a balloon's Animator from its type and can poll a caller-supplied function every 0.2
 * seconds for a float value. SetBaloonData cancels any running poll and stores the type. When the
 * type is not None and a function is given, it creates a shared PoolParamContext and starts the
 * repeating SlowUpdate. Each SlowUpdate passes that context to the function, copies its Param into
 * ParamCurrent, and stops polling once the function clears bContinuePooling. Awake must have
 * cached the Animator before SetBaloonData or IsMovingAnimationActive is used.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AqBaloon : MonoBehaviour
{
  private Animator mAnimatorBaloon;
  private AqBaloonTypeEnum mBaloonType;
  private bool mIsMovingAnimationActive;
  private Action<PoolParamContext<float>> mPoolParamFunction;
  public event Action<MonoBehaviour> OnClick;

  PoolParamContext<float> poolParamCached;
  float paramCurrent;

  public AqBaloonTypeEnum BaloonType
  {
    get { return mBaloonType; }
    protected set { mBaloonType = value; }
  }

  /// <summary>
  /// Calling this again first cancels the previous poll, so one balloon never polls two functions.
  /// With type None the new function is not stored and no poll starts, but the Animator still
  /// receives the type's integer value.
  /// </summary>
  public void SetBaloonData(AqBaloonTypeEnum baloonType, Action<PoolParamContext<float>> poolParamFunction = null, object poolParamFunctionContext = null)
  {
    StopSlowUpdate();

    BaloonType = baloonType;
    if (BaloonType != AqBaloonTypeEnum.None)
    {
      mPoolParamFunction = poolParamFunction;
      if (mPoolParamFunction != null)
      {
        StartSlowUpdate(poolParamFunctionContext);
      }
    }
    mAnimatorBaloon.SetInteger("BaloonType", (int)BaloonType);
  }


  float ParamCurrent
  {
    get { return paramCurrent; }
    set
    {
      paramCurrent = value;

      switch (BaloonType)
      {
      case AqBaloonTypeEnum.Researching:
      case AqBaloonTypeEnum.Researched:
      case AqBaloonTypeEnum.OpenAfterResearch:
      case AqBaloonTypeEnum.BuildingOrUpgrading:
      case AqBaloonTypeEnum.Happiness:
      case AqBaloonTypeEnum.Producing:
        {
          
        }
        break;
      }
    }
  }

  void StartSlowUpdate(object poolParamFunctionContext)
  {
    PoolParamContext<float> ctxt = new PoolParamContext<float>();
    ctxt.bContinuePooling = true;
    ctxt.Context = poolParamFunctionContext;
    poolParamCached = ctxt;
    
    // The repeating call finds its method by name, so renaming SlowUpdate stops polling. The first
    // call happens at once because the delay is 0.
    InvokeRepeating("SlowUpdate", 0f, 0.2f);
  }

  void StopSlowUpdate()
  {
    poolParamCached = null;
    CancelInvoke("SlowUpdate");
  }

  void SlowUpdate()
  {
    mPoolParamFunction(poolParamCached);
    ParamCurrent = poolParamCached.Param;
    if (!poolParamCached.bContinuePooling)
    {
      StopSlowUpdate();
    }
  }

  public bool IsMovingAnimationActive
  {
    get { return mIsMovingAnimationActive; }
    set
    {
      mAnimatorBaloon.SetBool("MovingAni", value);
      mIsMovingAnimationActive = value;
    }
  }

  #region Unity
  private void Reset()
  {
  }

  void Awake()
  {
    mAnimatorBaloon = gameObject.GetComponent<Animator>();
  }

  void Start()
  {
    IsMovingAnimationActive = true;
  }
  #endregion

  public class PoolParamContext<T>
  {
    public object Context;
    public bool bContinuePooling;
    public T Param;
  }
}
