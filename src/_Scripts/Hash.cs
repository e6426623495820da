/*
 * Central constants: the particle pool name, the audio category names, and precomputed Animator
 * hashes for parameter and state names, so call sites avoid hashing strings each time.
 */
using UnityEngine;

public static class Hash
{
    #region Pools
    /// <summary>
    /// Must match the "particles" pool name that ClickerObjectBase looks up in PoolManager.
    /// </summary>
    public const string poolParticles = "particles";
    #endregion
    public const string sfxCategory = "SFX";
    public const string musicCategory = "Music";
    #region Animator
    /// <summary>
    /// Computed once when the class is first used. These ids can be passed to Animator methods that
    /// take an int instead of a name.
    /// </summary>
    public static readonly int idMove = Animator.StringToHash("Move");
    public static readonly int idDead = Animator.StringToHash("Dead");
    public static readonly int idAttack = Animator.StringToHash("Attack");
    public static readonly int idIdle = Animator.StringToHash("Idle");
    public static readonly int idHello = Animator.StringToHash("Hello");
    public static readonly int idIdle1 = Animator.StringToHash("Idle1");
    public static readonly int idIdle2 = Animator.StringToHash("Idle2");
    public static readonly int idIdle3 = Animator.StringToHash("Idle3");
    public static readonly int idSpeed = Animator.StringToHash("Speed");

    public static readonly int stay_hello = Animator.StringToHash("stay_hello");
    public static readonly int stay_wait = Animator.StringToHash("stay_wait");
    public static readonly int stay_2 = Animator.StringToHash("stay_2");
    public static readonly int stay_3 = Animator.StringToHash("stay_3");
    public static readonly int stay_joy = Animator.StringToHash("stay_joy");

    public static readonly int walk = Animator.StringToHash("walk");

    /// <summary>
    /// Same hash as idHello, since both are made from "Hello".
    /// </summary>
    public static readonly int Hello = Animator.StringToHash("Hello");
    public static readonly int random = Animator.StringToHash("random");
    #endregion
}
