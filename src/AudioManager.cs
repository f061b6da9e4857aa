using UnityEngine;

/// <summary>
/// Plays the game's sounds through one AudioSource, as a scene-persistent singleton.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// The impact speed that plays a hit at full volume: the fastest throw a player can make.
    /// </summary>
    private const float LOUDEST_IMPACT = 15f;

    public static AudioManager audioManager;

    public AudioSource mobj_audioSource;
    public AudioClip mobj_cheering;
    public AudioClip mobj_hitPuck;
    public AudioClip mobj_hitGutter;
    public AudioClip mobj_hitWall;

    /// <summary>
    /// The first instance to run Awake is set here; any later copy destroys itself.
    /// </summary>
    void Awake()
    {
        if (audioManager == null)
        {
            DontDestroyOnLoad(gameObject);
            audioManager = this;
        }
        else if (audioManager != null)
        {
            Destroy(gameObject);
        }
    }

    public void PlayCheering()
    {
        mobj_audioSource.PlayOneShot(mobj_cheering, 1f);
    }

    public void PlayHitPuck(float impactSpeed)
    {
        mobj_audioSource.PlayOneShot(mobj_hitPuck, Volume(impactSpeed));
    }

    public void PlayHitGutter(float impactSpeed)
    {
        mobj_audioSource.PlayOneShot(mobj_hitGutter, Volume(impactSpeed));
    }

    public void PlayHitWall(float impactSpeed)
    {
        mobj_audioSource.PlayOneShot(mobj_hitWall, Volume(impactSpeed));
    }

    /// <summary>
    /// Louder the faster the impact, from silent at rest to full at LOUDEST_IMPACT.
    /// </summary>
    private float Volume(float impactSpeed)
    {
        return Mathf.Clamp(impactSpeed / LOUDEST_IMPACT, 0f, 1f);
    }
}
