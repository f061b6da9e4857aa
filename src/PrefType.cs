/// <summary>
/// Twenty-two keys for the saved player statistics; each member has a field of the same name, in
/// the same order, in SaveData.
/// </summary>
public enum PrefType
{
    NUM_INNINGS,
    PLAYER_NAME,
    PLAYER_NUM,
    TOTAL_POINTS,
    TOTAL_SHOTS,
    TOTAL_TIME,
    TOTAL_1_POINTERS_START,
    TOTAL_2_POINTERS_START,
    TOTAL_3_POINTERS_START,
    TOTAL_4_POINTERS_START,
    TOTAL_1_POINTERS_END,
    TOTAL_2_POINTERS_END,
    TOTAL_3_POINTERS_END,
    TOTAL_4_POINTERS_END,
    TOTAL_FOULS,
    COLLISIONS,
    GUTTER,
    AVG_VELOCITY,
    WINS,
    LOSS,
    TIE,
    WIN_PERCENT,
}
