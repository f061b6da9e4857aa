using System.Linq;
using UnityEngine;

/// <summary>
/// The crowd around the table: each team's supporters react to the game with the clips of the
/// AnimationClip list, as a scene-persistent singleton.
/// </summary>
public class CrowdScript : MonoBehaviour
{
    public static CrowdScript crowdScript;

    public Animation[] mobj_team1;
    public Animation[] mobj_team2;

    /// <summary>
    /// The first instance to run Awake is set here; any later copy destroys itself.
    /// </summary>
    void Awake()
    {
        if (crowdScript == null)
        {
            DontDestroyOnLoad(gameObject);
            crowdScript = this;
        }
        else if (crowdScript != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The team that the mode names (its Team1 or Team2 ending), or everyone, plays the mode's
    /// clip.
    /// </summary>
    /// <param name="mode">The crowd's reaction.</param>
    /// <param name="interrupt">True for game events: the clip starts now, cutting off the one
    /// playing. False for a puck's knocks: it waits for the one playing to end.</param>
    public void Cheer(Mode mode, bool interrupt)
    {
        string clip = ClipFor(mode).ToString();
        foreach (Animation member in Members(mode))
        {
            if (interrupt)
            {
                member.Play(clip);
            }
            else
            {
                member.PlayQueued(clip);
            }
        }
    }

    private Animation[] Members(Mode mode)
    {
        if (mode.ToString().EndsWith("Team1"))
        {
            return mobj_team1;
        }
        if (mode.ToString().EndsWith("Team2"))
        {
            return mobj_team2;
        }
        return mobj_team1.Concat(mobj_team2).ToArray();
    }

    private static AnimationClip ClipFor(Mode mode)
    {
        switch (mode)
        {
            case Mode.AllApplause:
            case Mode.ApplauseTeam1:
            case Mode.ApplauseTeam2:
                return AnimationClip.Applause_Cheering;
            case Mode.AllCheering:
                return AnimationClip.Victory;
            case Mode.AllFists:
            case Mode.FistsTeam1:
            case Mode.FistsTeam2:
                return AnimationClip.Heckle_Hand_Raise;
            case Mode.FingerTiltTeam1:
            case Mode.FingerTiltTeam2:
                return AnimationClip.Finger_Flick;
            case Mode.Mix1Team1:
            case Mode.Mix1Team2:
                return AnimationClip.Heckle;
            case Mode.Mix2Team1:
            case Mode.Mix2Team2:
                return AnimationClip.Three_Pointer;
            case Mode.TwoHandsTeam1:
            case Mode.TwoHandsTeam2:
                return AnimationClip.Mans_Hanger;
            default:
                return AnimationClip.Idle_Mix_1;
        }
    }
}
