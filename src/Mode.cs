/// <summary>
/// Sixteen modes: Idle, three all-crowd actions, and six actions that each come in a team 1 and a
/// team 2 variant.
/// </summary>
public enum Mode
{
    Idle,
    AllApplause,
    AllFists,
    AllCheering,
    ApplauseTeam1,
    ApplauseTeam2,
    FistsTeam1,
    FistsTeam2,
    Mix1Team1,
    Mix1Team2,
    Mix2Team1,
    Mix2Team2,
    TwoHandsTeam1,
    TwoHandsTeam2,
    FingerTiltTeam1,
    FingerTiltTeam2
}
