using System.Collections;
using OBTAVEL;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// A character of the main menu: random idle animations, and a talk animation while it says a
/// phrase.
/// </summary>
public class MenuSpeakerPerson : MonoBehaviour
{
    public enum MenuPersonType
    {
        TaxiDriver,
        Policeman,
        Fireman
    }

    [SerializeField]
    MenuPersonType _personType;
    [SerializeField]
    SkeletonGraphic _skeletonGraphic;
    [SerializeField, SpineAnimation]
    string[] _idleAnimations;
    [SerializeField, SpineAnimation]
    string _talkAnimation;

    bool _isSpeaking;

    public MenuPersonType PersonType
    {
        get { return _personType; }
    }

    public void InitSpeakerPerson()
    {
        _skeletonGraphic.Initialize(false);
        _skeletonGraphic.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// Starts a random idle after the delay; each idle that ends is followed by another.
    /// </summary>
    public void PlayRandomAnimation(float delay)
    {
        Invoke(nameof(PlayRandomIdle), delay);
    }

    /// <summary>
    /// Plays the phrase in the voice group with the talk animation; yielding the result waits until
    /// the phrase ends.
    /// </summary>
    public IEnumerator Speak(string phrase)
    {
        Debug.Log(name + " says " + phrase);
        _isSpeaking = true;
        _skeletonGraphic.AnimationState.SetAnimation(0, _talkAnimation, true);

        yield return AudioController.Play(phrase).Group(StreamGroup.VOICE).Start();

        _isSpeaking = false;
        PlayRandomIdle();
    }

    void PlayRandomIdle()
    {
        if (!_isSpeaking)
            _skeletonGraphic.AnimationState.SetAnimation(0, _idleAnimations[Random.Range(0, _idleAnimations.Length)], false);
    }

    void OnAnimationComplete(TrackEntry trackEntry)
    {
        if (!_isSpeaking)
            PlayRandomIdle();
    }

    void OnDestroy()
    {
        if (_skeletonGraphic != null && _skeletonGraphic.AnimationState != null)
            _skeletonGraphic.AnimationState.Complete -= OnAnimationComplete;
    }
}
