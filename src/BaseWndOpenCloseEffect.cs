/*
 * Turns a component on the same object as a GUIWindow into that window's open and/or close effect,
 * picked by the two enable flags in Awake. Each Run stores the window's completion callback, plays
 * the matching clip if one is set, and then calls the virtual hook. By default the hook finishes
 * at once. An override that delays must call CompleteOpen or CompleteClose later, or the window
 * never completes. The stored callback is cleared before it is invoked, so each Run completes at
 * most once.
 */
using UnityEngine;
using System;

public abstract class BaseWndOpenCloseEffect : MonoBehaviour, GUIWindow.IOpenEffect, GUIWindow.ICloseEffect
{
    public bool enableOpenEffect;
    public bool enableCloseEffect;

    [Tooltip("Extra open animation clip")]
    public AnimationClip openAnimClip;

    [Tooltip("Extra close animation clip")]
    public AnimationClip closeAnimClip;

    private GUIWindow _window;
    protected GUIWindow window { get { return _window; } }

    public virtual void Awake() {
        var window = _window = gameObject.GetComponent<GUIWindow>();
        if (window != null) {
            if (enableOpenEffect) {
                window.openEffect = this;
            }
            if (enableCloseEffect) {
                window.closeEffect = this;
            }
        }
    }

    protected virtual void OnOpenEffect() {
        CompleteOpen();
    }

    protected virtual void OnCloseEffect() {
        CompleteClose();
    }

    private Action onOpenComplete;
    protected void CompleteOpen() {
        InvokeOnComplete(ref onOpenComplete);
    }

    private Action onCloseComplete;
    protected void CompleteClose() {
        InvokeOnComplete(ref onCloseComplete);
    }

    void GUIWindow.IOpenEffect.Run(Action onComplete) {
        onOpenComplete = onComplete;
        PlayAnimClip(openAnimClip);
        OnOpenEffect();
    }

    void GUIWindow.ICloseEffect.Run(Action onComplete) {
        onCloseComplete = onComplete;
        PlayAnimClip(closeAnimClip);
        OnCloseEffect();
    }

    /// <summary>
    /// Copies the callback and nulls the field before calling it. A second Complete call, or one
    /// made from inside the handler, then does nothing.
    /// </summary>
    private void InvokeOnComplete(ref Action onCompete) {
        if(onCompete != null) {
            var handler = onCompete;
            onCompete = null;
            handler();
        }
    }

    private void PlayAnimClip(AnimationClip clip) {
        if(clip == null) return;
        var animation = gameObject.GetComponent<Animation>();
        if(animation == null) {
            animation = gameObject.AddComponent<Animation>();
        }

        // Adds the clip under its own name, so Play can find it by that name even on an Animation
        // component created just above.
        animation.AddClip(clip, clip.name);

        animation.clip = clip;
        animation.Play(clip.name);
    }
}
