/*
 * Runs a two-player shuffleboard match with a fixed set of puck objects. Start leaves the game
 * idle on the title screen, and StartGame or ContinueGame reset the pucks and pick who shoots
 * first. Update then drives each shot from the active puck's state. When a puck reaches Stopped,
 * GetScoreResult reports the shot and schedules NextShot, which alternates players until both have
 * thrown four times; TallyScore then settles the inning and the saved statistics. activePuck and
 * activePlayerIndex are the state every step reads, isGameOver switches Update off between
 * matches, and the camera follows a sliding puck and snaps back between shots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Values count up from Idle = 0 to BoardSlap = 7; the crowd calls in this class pass Mode values,
/// not these.
/// </summary>
public enum AmbientType
{
    Idle=0,
    ApplauseTeam1,
    ApplauseTeam2,
    FingerTiltTeam1,
    FingerTiltTeam2,
    FingerFlickTeam1,
    FingerFlickTeam2,
    BoardSlap
}
/// <summary>
/// Declared in the global namespace, so global-namespace code that also imports UnityEngine
/// resolves AnimationClip to this enum and not to Unity's asset class; values run from
/// None_Cheering = 0 to Idle_Mix_2 = 16.
/// </summary>
public enum AnimationClip
{
    None_Cheering=0,
    Applause_Cheering,
    Three_Pointer,
    Mans_Hanger,
    Mans_Hanger_reversed,
    Finger_Flick,
    Reverse_Finger_Flick,
    Heckle,
    Heckle_Hand_Raise,
    Victory,
    Full_Time_Games,
    Fold_Arms,
    Reverse_Fold_Arms,
    Stretching,
    Idle_Mix_1,
    Pint,
    Idle_Mix_2
}
public class GameManager : MonoBehaviour
{

    public string version = "1.3"; // note: don't forget this in case of update

    /// <summary>
    /// ViewTableClick steps through these states in the order side, top, game and back to side.
    /// </summary>
    enum CameraState
    {
        showTopView = 0,
        showSideView = 1,
        showGameView = 2
    }
    private bool mbln_PlayCPU = true;

    /// <summary>
    /// While true, Update returns at once, so no aiming, friction change or scoring runs; Start
    /// sets it so the title screen stays idle.
    /// </summary>
    public bool isGameOver;
    public bool isDebug = false;

    /// <summary>
    /// Sets how many Player objects a new game creates; the rest of the class indexes players[0]
    /// and players[1] directly, so it must be at least 2.
    /// </summary>
    public int numberOfPlayers = 2;
    /// <summary>
    /// Index into players of whoever shoots now, 0 or 1; it also chooses between pucksPlayer1 and
    /// pucksPlayer2, and the CPU checks compare it with 1.
    /// </summary>
    private int activePlayerIndex = 0;
    /// <summary>
    /// Set to 1 by a new game and raised once per ResetPucks(true); NextShot and TallyScore compare
    /// it with gint_numInnings to decide whether this inning ends the match.
    /// </summary>
    private int mint_inningCount = 1;
    private DateTime mdt_dateStamp;

    /// <summary>
    /// The puck currently in play, set by DecideLeadoffShooter and NextShot; Update, FixedUpdate,
    /// the camera methods and PanPuck all read it.
    /// </summary>
    private GameObject activePuck;
    /// <summary>
    /// Indexed by the owner's shotCount, which stays between 0 and 3 while an inning runs, so each
    /// list needs at least four pucks; ResetPuck returns the same objects to the spawn point every
    /// inning.
    /// </summary>
    public List<GameObject> pucksPlayer1;
    public List<GameObject> pucksPlayer2;
    public List<Player> players = new List<Player>();
    /// <summary>
    /// Set by TallyScore to the player with the higher running total, or null when the totals are
    /// equal.
    /// </summary>
    public Player mobj_winner = null;

    public Transform spawnPoint;
    public Vector3 camStartingPosition;
    public Quaternion camStartingRotation;
    public Vector3 cameraFollowOffset;
    public Transform topView;
    public Transform sideView;
    public GameObject leftArrow;
    public GameObject rightArrow;

    public GUIScript mobj_guiScript;
    private GameObject menuManager;

    /// <summary>
    /// Sampled with the puck's progress toward the table edge, about 0 at the spawn distance and 1
    /// at the edge; the sample is divided by 10 before it is added to the base dynamic friction.
    /// </summary>
    public AnimationCurve frictionAdjustment;
    public Transform tableEdge;
    public BoxCollider playSurface;
    public PhysicMaterial shuffleBoard_Base;
    /// <summary>
    /// Z distance from the spawn point to the table edge, worked out once in Start and used as the
    /// denominator of the friction progress in Update.
    /// </summary>
    private float distanceToEdge;
    /// <summary>
    /// Delay in seconds before Invoke calls NextShot; while that Invoke is pending, Update does not
    /// score the stopped puck again.
    /// </summary>
    public float timeBetweenShots = 2.0f; 

    private Camera mainCamera;

    /// <summary>
    /// Starts at showSideView, so the first ViewTableClick moves the camera away from the puck.
    /// </summary>
    private CameraState camTransformState = CameraState.showSideView;

    /// <summary>
    /// SmoothDamp's running velocity; it has to survive between frames for the camera to ease
    /// instead of jump, which is why it is a field.
    /// </summary>
    private Vector3 camVelocity;
    /// <summary>
    /// Roughly the time in seconds SmoothDamp takes to close the gap to the aim position.
    /// </summary>
    private float smoothTime = 0.25f;
    /// <summary>
    /// The arrows sit 0.3 to either side of the puck in x and 0.4 ahead in z; PanCameraForAim
    /// negates the x value for the left arrow.
    /// </summary>
    private Vector3 arrowOffset = new Vector3(0.3f, 0, 0.4f);
    /// <summary>
    /// Seconds of sliding added up in FixedUpdate and used as the follow camera's Lerp factor;
    /// Update sets it back to 0 while a shot is being set up.
    /// </summary>
    private float timeSinceShot;

    // Caching references
    private Puck activePuckComponent;

    /// <summary>
    /// Shots already taken by the active player, which is also the index of that player's next
    /// unused puck.
    /// </summary>
    public int ActiveShotCount { get { return players[activePlayerIndex].shotCount; } }

    private void Start()
    {
        try
        {
            // Remembered so NextShot, ShowTopViewCamera(false) and ReturnToHomeClick can put the
            // camera back where the scene began.
            mainCamera = Camera.main;
            camStartingPosition = mainCamera.transform.position;
            camStartingRotation = mainCamera.transform.rotation;

            isGameOver = true;
            // A new-game reset creates the Player objects and parks every puck, hidden, at the
            // spawn point.
            ResetPucks(false);
            // Null selects player 1's first puck but leaves it inactive, so the activeSelf check
            // in Update keeps the title screen idle.
            DecideLeadoffShooter(null);
            // PlayerPrefs.GetInt returns 0 for a missing key, and with 0 innings the first inning
            // already meets the match-over check.
            mobj_guiScript.gint_numInnings = PlayerPrefs.GetInt("NUM_INN_INPUT");

            // Loaded before GetAndroidID and GetUsername because both read PLAYER_NAME.
            SaveData.saveData.Load();
                            
            GetAndroidID();
            GetUsername();
           

            // Measured along z only, while Update divides the puck's full 3D distance to the edge
            // by it.
            distanceToEdge = tableEdge.transform.position.z - spawnPoint.transform.position.z;
            // Starts the surface at the base friction; Update adds the curve term to
            // shuffleBoard_Base's value rather than to the current one, so the adjustment does not
            // build up from frame to frame.
            playSurface.material.dynamicFriction = shuffleBoard_Base.dynamicFriction;
            playSurface.material.staticFriction = shuffleBoard_Base.staticFriction;

            UnityEngine.QualitySettings.shadowDistance = 50;
        }
        catch(Exception e)
        {
            //swallow
        }
    }

    /// <summary>
    /// A saved name still equal to "Player" counts as no name chosen, so the username canvas opens;
    /// any other name goes straight to the title canvas and is copied into AndroidUser.
    /// </summary>
    private void GetUsername()
    {
        try
        {
            if (SaveData.saveData.PLAYER_NAME == "Player")
            {
                mobj_guiScript.EnableUI(whichCanvas.username);
            }
            else {
                mobj_guiScript.EnableUI(whichCanvas.title);
                AndroidUser.username = SaveData.saveData.PLAYER_NAME;
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Through the Android bridge, asks the current activity for the wifi system service and shows
    /// the string returned by its connection info's getMacAddress as the title; it can only work
    /// where that Java bridge exists.
    /// </summary>
    private void GetAndroidNetwork()
    {
        AndroidJavaObject wifi;

        using (AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
        {
            wifi = currentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
        }
        var info = wifi.Call<AndroidJavaObject>("getConnectionInfo");
        string myMacAddress = info.Call<string>("getMacAddress");

        mobj_guiScript.ChangeTitle(myMacAddress);
    }

    /// <summary>
    /// Copies the saved name and Unity's SystemInfo device fields into the static AndroidUser;
    /// memory is stored as text in the megabytes SystemInfo reports.
    /// </summary>
    private void GetAndroidID()
    {
        try
        {
            AndroidUser.username = SaveData.saveData.PLAYER_NAME;
            AndroidUser.uniqueID = SystemInfo.deviceUniqueIdentifier;
            AndroidUser.model = SystemInfo.deviceModel;
            AndroidUser.os = SystemInfo.operatingSystem;
            AndroidUser.memory = SystemInfo.systemMemorySize.ToString();
            AndroidUser.processor = SystemInfo.processorType;
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Sends every puck back to the spawn point hidden, then either starts a new game (false) or
    /// moves to the next inning with the same players (true). A new game recreates the Player
    /// objects and gives player 1 the leadoff. The next inning keeps totals, zeroes shot counts and
    /// gives the leadoff to the winner of the last inning's score; on a tied inning the higher
    /// running total leads, and player 1 leads if that is also tied.
    /// </summary>
    private void ResetPucks(bool continueGame)
    {
        try
        {
            foreach (GameObject puck in pucksPlayer1) {
                ResetPuck(puck);
            }

            foreach (GameObject puck in pucksPlayer2)
            {
                ResetPuck(puck);
            }

            // if new game
            if (!continueGame) {
                players.Clear();
                for (int i = 0; i < numberOfPlayers; i++) {
                    players.Add(new Player(i + 1));
                }
                // Player 1 takes the saved name; the others keep whatever name the Player
                // constructor gives them.
                players[0].name = SaveData.saveData.PLAYER_NAME;

                mint_inningCount = 1;
                mobj_guiScript.UpdateInning(mint_inningCount);
                mobj_guiScript.ResetScore();
                DecideLeadoffShooter(players[0]);

            // if continue with same players
            } else {
                mint_inningCount++;
                mobj_guiScript.UpdateInning(mint_inningCount);
                for (int i = 0; i < numberOfPlayers; i++) {
                    players[i].shotCount = 0;
                }

                // Example: inning scores 3 to 1 give player 1 the leadoff; 2 to 2 with totals 5
                // and 7 give it to player 2; 2 to 2 with totals 7 and 7 give it to player 1. Only
                // the first two cases refresh the score display.
                if(players[0].score > players[1].score) {
                    mobj_guiScript.UpdateScore(players[0]);
                    DecideLeadoffShooter(players[0]);
                } else if (players[1].score > players[0].score)
                {
                    mobj_guiScript.UpdateScore(players[1]);
                    DecideLeadoffShooter(players[1]);
                } else if (players[1].totalScore > players[0].totalScore) {
                    DecideLeadoffShooter(players[1]);
                } else {
                    DecideLeadoffShooter(players[0]);
                }

            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Points activePlayerIndex and activePuck at the given player's next puck, indexed by their
    /// shotCount, and highlights that player in the GUI. Null means no match is running: player 1's
    /// puck is chosen but hidden. Any player whose number is not 1 is handled as player 2.
    /// </summary>
    private void DecideLeadoffShooter(Player winner) {
    try
        {
            if (winner == null)
            {
                activePlayerIndex = 0;
                activePuck = pucksPlayer1[ActiveShotCount];
                activePuck.SetActive(false);
            }
            else if (winner.playerNumber == 1)
            {
                activePlayerIndex = 0;
                activePuck = pucksPlayer1[ActiveShotCount];
                activePuck.SetActive(true);
            }
            else
            {
                activePlayerIndex = 1;
                activePuck = pucksPlayer2[ActiveShotCount];
                activePuck.SetActive(true);
            }

            mobj_guiScript.TogglePlayer(activePlayerIndex);
        }
    catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Returns one puck to the spawn pose as a stopped, unscored, human-controlled puck in the
    /// Resting state with no foul, and deactivates it. The sphere collider goes off and the mesh
    /// collider on, the pairing every fresh puck starts with.
    /// </summary>
    private void ResetPuck(GameObject o) {
        try
        {
            o.transform.position = spawnPoint.position;
            o.transform.rotation = spawnPoint.rotation;
            // this assumes that CPU computer is only every on active player 2
            o.GetComponent<Puck>().playingCpuEnabled = false;
            o.GetComponent<Puck>().puckState = Puck.PuckState.Resting;
            o.GetComponent<Puck>().Score = 0;
            o.GetComponent<Puck>().Foul = false;
            o.GetComponent<Rigidbody>().velocity = Vector3.zero;
            o.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            o.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            o.GetComponent<SphereCollider>().enabled = false;
            o.GetComponent<MeshCollider>().enabled = true;
            o.SetActive(false);

        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Each frame, acts on the active puck's state: Resting shows the aim arrows and pans the
    /// camera for a human, the setup states hide the arrows and the view button, Sliding and
    /// AutoShot raise friction near the edge, and Stopped scores the shot. Escape is read before
    /// the idle guard, so it quits even between matches.
    /// </summary>
    private void Update() {
        if (Input.GetKey(KeyCode.Escape))
        {
            mobj_guiScript.Quit();
        }

        // A hidden puck also counts as idle, which covers the title screen after
        // DecideLeadoffShooter(null) and the table views after ViewTableClick hides the puck.
        if(activePuck == null || isGameOver || !activePuck.activeSelf)
        {
            return;
        }

        switch (activePuck.GetComponent<Puck>().puckState) {
            case Puck.PuckState.Resting:
                // The CPU's puck gets no arrows and no aim panning; it stays Resting until PanPuck
                // moves it to Set.
                if (activePuck.GetComponent<Puck>().playingCpuEnabled)
                {
                    leftArrow.SetActive(false);
                    rightArrow.SetActive(false);
                }
                else
                {
                    if (!leftArrow.activeSelf)
                    {
                        leftArrow.SetActive(true);
                    }
                    if (!rightArrow.activeSelf)
                    {
                        rightArrow.SetActive(true);
                    }
                    PanCameraForAim();
                }
                break;
            case Puck.PuckState.Aiming:
            case Puck.PuckState.Pan:
            case Puck.PuckState.Set:
            case Puck.PuckState.Throw:
                if (leftArrow.activeSelf)
                {
                    leftArrow.SetActive(false);
                }
                if (rightArrow.activeSelf)
                {
                    rightArrow.SetActive(false);
                }
                // reset timer to follow puck
                if (timeSinceShot != 0f)
                {
                    timeSinceShot = 0f;
                }
                mobj_guiScript.EnableViewButton(false);
                break;
            case Puck.PuckState.Sliding:
            case Puck.PuckState.AutoShot:
                // adjust friction as puck gets closer to edge
                playSurface.material.dynamicFriction = shuffleBoard_Base.dynamicFriction + frictionAdjustment.Evaluate(1 - Vector3.Distance(activePuck.transform.position, tableEdge.position) / distanceToEdge) / 10f;
                break;
            case Puck.PuckState.Stopped:
                // IsInvoking with no arguments is true while any Invoke on this component is
                // pending, so once GetScoreResult has queued NextShot the stopped puck is not
                // scored again on later frames. In debug mode a stopped puck is never scored.
                if(!isGameOver && !IsInvoking() && !isDebug)
                {
                    GetScoreResult();
                }
                break;
            default:
                // Any PuckState not listed above ends the frame with this exception.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// While the puck slides the camera follows it at cameraFollowOffset. More than 3.8 units away,
    /// it eases in with a Lerp whose factor is the sliding time so far, so after about a second the
    /// factor reaches 1 and the camera sits on the offset; closer than that it is placed there at
    /// once. Time.deltaTime here returns the fixed step.
    /// </summary>
    private void FixedUpdate() 
    {
        if (activePuck.GetComponent<Puck>().puckState == Puck.PuckState.Sliding) {
            timeSinceShot += Time.deltaTime;
            if (Vector3.Distance(activePuck.transform.position, mainCamera.transform.position) > 3.8) {
                mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, activePuck.transform.position + cameraFollowOffset, timeSinceShot);
            } else {
                mainCamera.transform.position = activePuck.transform.position + cameraFollowOffset;
            }
        }
    }

    /// <summary>
    /// Eases the camera's x and y toward the puck plus cameraFollowOffset while keeping its current
    /// z, and places both arrows beside the puck with no smoothing, so the arrows track the puck
    /// exactly while the view lags.
    /// </summary>
    private void PanCameraForAim()
    {
        Vector3 tempPos = Vector3.SmoothDamp(mainCamera.transform.position, activePuck.transform.position + cameraFollowOffset, ref camVelocity, smoothTime);
        mainCamera.transform.position = new Vector3(tempPos.x, tempPos.y, mainCamera.transform.position.z);
        leftArrow.transform.position = activePuck.transform.position + new Vector3(-arrowOffset.x, arrowOffset.y, arrowOffset.z);
        rightArrow.transform.position = activePuck.transform.position + new Vector3(arrowOffset.x, arrowOffset.y, arrowOffset.z);
    }

    /// <summary>
    ///  Check Score after puck is stopped in the play area
    /// </summary>
    private void GetScoreResult()
    {
        // Reports one stopped puck: a foul hides it and shows "Foul", and a Score of 1 to 4 shows
        // its message, plays cheering and picks that team's crowd reaction. Only pucks tagged
        // PuckPlayer1 add to the saved counts. A puck with no foul and a Score outside 1 to 4
        // shows nothing, but NextShot is still queued after timeBetweenShots.
        try
        {
            if (activePuck.GetComponent<Puck>().Foul)
            {
                if (activePuck.GetComponent<Puck>().tag == "PuckPlayer1")
                {
                    SaveData.saveData.TOTAL_FOULS++;
                }

                CrowdScript.crowdScript.Cheer(Mode.Idle, true);
                StartCoroutine(mobj_guiScript.DisplayMessage("Foul", 1.0f));
                activePuck.SetActive(false);
            }
            else if (activePuck.GetComponent<Puck>().Score == 1) {
                if (activePuck.GetComponent<Puck>().tag == "PuckPlayer1")
                {
                    SaveData.saveData.TOTAL_1_POINTERS_START++;
                    CrowdScript.crowdScript.Cheer(Mode.FingerTiltTeam1, true);
                }
                else
                {
                    CrowdScript.crowdScript.Cheer(Mode.FingerTiltTeam2, true);
                }
                StartCoroutine(mobj_guiScript.DisplayMessage("1 Point", 1f));
                AudioManager.audioManager.PlayCheering();
            } else if (activePuck.GetComponent<Puck>().Score == 2) {
                if (activePuck.GetComponent<Puck>().tag == "PuckPlayer1")
                {
                    SaveData.saveData.TOTAL_2_POINTERS_START++;
                    CrowdScript.crowdScript.Cheer(Mode.Mix1Team1, true);
                }
                else
                {
                    CrowdScript.crowdScript.Cheer(Mode.Mix1Team2, true);
                }
                StartCoroutine(mobj_guiScript.DisplayMessage("2 Points", 1f));
                AudioManager.audioManager.PlayCheering();
            } else if (activePuck.GetComponent<Puck>().Score == 3) {
                if (activePuck.GetComponent<Puck>().tag == "PuckPlayer1")
                {
                    SaveData.saveData.TOTAL_3_POINTERS_START++;
                    CrowdScript.crowdScript.Cheer(Mode.Mix2Team1, true);
                }
                else
                {
                    CrowdScript.crowdScript.Cheer(Mode.Mix2Team2, true);
                }
                StartCoroutine(mobj_guiScript.DisplayMessage("3 Pointer!", 1f));
                AudioManager.audioManager.PlayCheering();
            } else if (activePuck.GetComponent<Puck>().Score == 4) {
                if (activePuck.GetComponent<Puck>().tag == "PuckPlayer1")
                {
                    SaveData.saveData.TOTAL_4_POINTERS_START++;
                    CrowdScript.crowdScript.Cheer(Mode.TwoHandsTeam1, true);
                }
                else
                {
                    CrowdScript.crowdScript.Cheer(Mode.TwoHandsTeam2, true);
                }
                StartCoroutine(mobj_guiScript.DisplayMessage("Hanger!!!", 1f));
                AudioManager.audioManager.PlayCheering();
            }

            // progress to next shot
            Invoke("NextShot", timeBetweenShots);
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// alternate players and set the correct puck to active state
    /// if the number of shots is greater than 3, 
    /// then decide winner of game and display on GUI
    /// </summary>
    public void NextShot() {
        // Runs through Invoke after each scored shot: resets the camera, counts the shot, and
        // either ends the inning once both players have four or hands the turn over. On the last
        // inning it tallies the match and shows the winner from the top view; earlier innings are
        // tallied and ContinueGame starts the next one at once. Example: with two innings set, the
        // fourth shots of inning 2 give 2 >= 2 and the winner screen.
        string result = string.Empty;
        try
        {
            mainCamera.transform.position = camStartingPosition;
            mainCamera.transform.rotation = camStartingRotation;
            players[activePlayerIndex].shotCount++;
            if (players[0].shotCount == 4 && players[1].shotCount == 4) {
                if (mint_inningCount >= mobj_guiScript.gint_numInnings)
                {
                    isGameOver = true;
                    CancelInvoke("NextShot");
                    result = TallyScore();
                    ShowTopViewCamera(true);
                    mobj_guiScript.WinnerScreen(result);
                }
                else
                {
                    isGameOver = true;
                    CancelInvoke("NextShot");
                    result = TallyScore();
                    ContinueGame();
                }
            } else {
                // toggle players
                activePlayerIndex++;

                // reset shotplayer
                if (activePlayerIndex > players.Count - 1)
                {
                    // Wraps back to the first player, so with two players the index goes 0, 1, 0.
                    activePlayerIndex = 0;
                }
                mobj_guiScript.TogglePlayer(activePlayerIndex);

                // set active puck
                if (activePlayerIndex == 0)
                {
                    // shotCount is the number of shots already thrown, so it picks the next unused
                    // puck: after two shots, index 2 is the third puck.
                    activePuck = pucksPlayer1[ActiveShotCount];
                }
                else
                {
                    activePuck = pucksPlayer2[ActiveShotCount];
                }
                activePuck.SetActive(true);

                // check if player or CPU is active
                if (mobj_guiScript.gbln_Playing_CPU && activePlayerIndex == 1) {
                    activePuck.GetComponent<Puck>().playingCpuEnabled = true;
                    PanPuck();
                } else {
                    mobj_guiScript.EnableViewButton(true);
                }
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Starts a fresh match from the title: jumps the intro camera path to its end if it is still
    /// playing, clears isGameOver, stamps the start time on the GUI, rebuilds players and pucks
    /// with player 1 leading, reads the inning count again and switches to the in-game canvas with
    /// a crowd cheer.
    /// </summary>
    public void StartGame()
    {
        try
        {
            GameObject obj = GameObject.FindGameObjectWithTag("StartingCameraPath");
            if (obj)
            {
                if (obj.GetComponent<CameraPathAnimator>().isPlaying)
                {
                    obj.GetComponent<CameraPathAnimator>().Seek(1);

                }
            }
            isGameOver = false;

            mdt_dateStamp = DateTime.Now;
            mobj_guiScript.gdt_timeStamp = mdt_dateStamp;
            ResetPucks(false);
            DecideLeadoffShooter(players[0]);
            mobj_guiScript.gint_numInnings = PlayerPrefs.GetInt("NUM_INN_INPUT");
            mobj_guiScript.EnableUI(whichCanvas.ingame);
            StartCoroutine(mobj_guiScript.DisplayMessage("Begin\r\nMatch", 1));
            CrowdScript.crowdScript.Cheer(Mode.AllCheering, true);
            AudioManager.audioManager.PlayCheering();
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Starts the next inning from a button: takes the camera out of the top view, then runs the
    /// same steps as ContinueGame. When the CPU leads off, its first pan waits three seconds
    /// through Invoke with the view button off; ReturnToHomeClick cancels that pending PanPuck.
    /// </summary>
    public void ContinueGameClick()
    {
        try
        {
            ShowTopViewCamera(false);
            isGameOver = false;
            mdt_dateStamp = DateTime.Now;
            mobj_guiScript.gdt_timeStamp = mdt_dateStamp;
            ResetPucks(true);
            mobj_guiScript.EnableUI(whichCanvas.ingame);
            StartCoroutine(mobj_guiScript.DisplayMessage("Begin\r\nMatch", 1));
            CrowdScript.crowdScript.Cheer(Mode.AllApplause, true);
            AudioManager.audioManager.PlayCheering();

            // check if player or CPU is active
            if (mobj_guiScript.gbln_Playing_CPU && activePlayerIndex == 1)
            {
                activePuck.GetComponent<Puck>().playingCpuEnabled = true;
                mobj_guiScript.EnableViewButton(false);
                Invoke("PanPuck", 3);
            }
            else
            {
                mobj_guiScript.EnableViewButton(true);
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Returns the game to the idle title state Start sets up: a hidden player-1 puck, no arrows,
    /// the starting camera pose and isGameOver set.
    /// </summary>
    public void ReturnToHomeClick()
    {
        try
        {
            isGameOver = true;
            // A shot or pan queued by the match must not fire on the title screen.
            CancelInvoke("NextShot");
            CancelInvoke("PanPuck");
            ResetPucks(false);
            DecideLeadoffShooter(null);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
            mainCamera.transform.position = camStartingPosition;
            mainCamera.transform.rotation = camStartingRotation;
            mobj_guiScript.EnableUI(whichCanvas.title);
            // Restores normal time so physics and Invoke timers run at full speed on the title
            // screen.
            Time.timeScale = 1;
            CrowdScript.crowdScript.Cheer(Mode.AllApplause, true);
            AudioManager.audioManager.PlayCheering();
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Each click moves to the next of three views: the first hides the puck and arrows and moves
    /// the camera to the sideView transform, the second moves it to the topView transform, and the
    /// third shows the puck and arrows again and puts the camera behind the puck at the starting
    /// rotation.
    /// </summary>
    public void ViewTableClick()
    {
        switch (camTransformState) {
            case CameraState.showSideView:
                activePuck.SetActive(false);
                leftArrow.SetActive(false);
                rightArrow.SetActive(false);
                camTransformState = CameraState.showTopView;
                Camera.main.transform.position = sideView.position;
                Camera.main.transform.rotation = sideView.rotation;
                break;
            case CameraState.showTopView:
                camTransformState = CameraState.showGameView;
                Camera.main.transform.position = topView.position;
                Camera.main.transform.rotation = topView.rotation;
                break;
            case CameraState.showGameView:
                activePuck.SetActive(true);
                leftArrow.SetActive(true);
                rightArrow.SetActive(true);
                camTransformState = CameraState.showSideView;
                Camera.main.transform.position = activePuck.transform.position + cameraFollowOffset;
                Camera.main.transform.rotation = camStartingRotation;
                break;
            default:
                camTransformState = CameraState.showGameView;
                break;
        }        
    }

    /// <summary>
    /// Starts the next inning directly from NextShot without moving the camera. ResetPucks(true)
    /// raises the inning count and picks the leadoff from the last inning's scores before the CPU
    /// check reads activePlayerIndex.
    /// </summary>
    public void ContinueGame()
    {
        try
        {
            isGameOver = false;
            mdt_dateStamp = DateTime.Now;
            mobj_guiScript.gdt_timeStamp = mdt_dateStamp;
            ResetPucks(true);
            mobj_guiScript.EnableUI(whichCanvas.ingame);
            StartCoroutine(mobj_guiScript.DisplayMessage("Inning Change", 1));
            CrowdScript.crowdScript.Cheer(Mode.AllApplause, true);
            AudioManager.audioManager.PlayCheering();

            // check if player or CPU is active
            if (mobj_guiScript.gbln_Playing_CPU && activePlayerIndex == 1)
            {
                activePuck.GetComponent<Puck>().playingCpuEnabled = true;
                mobj_guiScript.EnableViewButton(false);
                Invoke("PanPuck", 3);
            }
            else
            {
                mobj_guiScript.EnableViewButton(true);
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Scores an inning from each puck's final score and z position, adds the result to both
    /// running totals, updates the saved statistics and returns the text for the winner screen, or
    /// null if anything throws. A player scores alone when the other has no scoring puck; when both
    /// have one, a puck counts only if it lies farther along z than the opponent's reference puck.
    /// </summary>
    public string TallyScore()
    {
        int score = 0;
        int player1Score = 0;
        int player2Score = 0;
        int intSavedWins = 0;
        int intSavedGames = 0;

        Score tScore;
        List<Score> listScore1 = new List<Score>();
        List<Score> listScore2 = new List<Score>();
        string winnerMessage = string.Empty;

        try
        {
            // Only player 1's end-of-inning point counts go into the saved stats; player 2's
            // scoring pucks are collected but not counted there.
            foreach (GameObject x in pucksPlayer1)
            {
                score = x.GetComponent<Puck>().GetFinalScore();
                if (score > 0)
                {
                    tScore = new Score() { score = score, position = x.transform.position.z };
                    if (score == 1)
                    {
                        SaveData.saveData.TOTAL_1_POINTERS_END++;
                    }
                    else if (score == 2)
                    {
                        SaveData.saveData.TOTAL_2_POINTERS_END++;
                    }
                    else if (score == 3)
                    {
                        SaveData.saveData.TOTAL_3_POINTERS_END++;
                    }
                    else if (score == 4)
                    {
                        SaveData.saveData.TOTAL_4_POINTERS_END++;
                    }
                    listScore1.Add(tScore);
                }
            }
            
            foreach (GameObject x in pucksPlayer2)
            {
                score = x.GetComponent<Puck>().GetFinalScore();
                if (score > 0)
                {
                    tScore = new Score() { score = score, position = x.transform.position.z };
                    listScore2.Add(tScore);
                }
            }

            // Cases
            if (listScore1.Count == 0 && listScore2.Count == 0) {
                //inning over
            } else if (listScore1.Count > 0 && listScore2.Count == 0) {
                //player 1
                for(int i = 0; i < listScore1.Count; i++) {
                    player1Score += listScore1[i].score;
                }
            } else if (listScore1.Count == 0 && listScore2.Count > 0) {
                //player 2
                for (int i = 0; i < listScore2.Count; i++)
                {
                    player2Score += listScore2[i].score;
                }
            } else {
                //compare
                
                listScore1.Sort();
                // Sort uses Score's own ordering, and whichever entry comes first is the reference
                // the opponent's pucks must beat. Example: with player 2's first entry at z 4, a
                // player-1 puck at z 5 scores and one at z 3 does not; equal z counts for neither
                // side.
                listScore2.Sort();

                for (int i = 0; i < listScore1.Count; i++) {
                    if(listScore1[i].position > listScore2[0].position) {
                        player1Score += listScore1[i].score;
                    }
                }

                for (int i = 0; i < listScore2.Count; i++)
                {
                    if (listScore2[i].position > listScore1[0].position)
                    {
                        player2Score += listScore2[i].score;
                    }
                }

            }

            // score holds only this inning and is what ResetPucks(true) uses for the next leadoff;
            // totalScore adds up across the match.
            players[0].score = player1Score;
            players[1].score = player2Score;
            players[0].totalScore += player1Score;
            players[1].totalScore += player2Score;

            // NUM_INNINGS goes up on every tally, while the match's record (wins, losses, ties,
            // points and WIN_PERCENT over the matches played) is kept once, when its last inning
            // is tallied.
            SaveData.saveData.NUM_INNINGS++;
            bool matchOver = mint_inningCount >= mobj_guiScript.gint_numInnings;
            // figure out a winner
            if (players[0].totalScore > players[1].totalScore)
            {
                // Save Stats
                if (matchOver)
                {
                    SaveData.saveData.WINS++;
                    SaveData.saveData.TOTAL_POINTS += players[0].totalScore;
                    intSavedWins = SaveData.saveData.WINS;
                    intSavedGames = SaveData.saveData.WINS + SaveData.saveData.LOSS + SaveData.saveData.TIE;
                    // The float cast avoids integer division: 3 wins over 3 + 1 + 1 games gives
                    // 0.6 instead of 0.
                    float win = (float)intSavedWins / intSavedGames;
                    SaveData.saveData.WIN_PERCENT = win;
                }
                // The winner and message come from running totals after every inning, not only the
                // last one.
                mobj_winner = players[0];
                winnerMessage = players[0].name + " Wins" + "\r\n\r\n" + players[0].totalScore.ToString() + " to " + players[1].totalScore.ToString();
            }
            else if (players[0].totalScore < players[1].totalScore)
            {
                // Save Stats
                if (matchOver)
                {
                    SaveData.saveData.LOSS++;
                    intSavedWins = SaveData.saveData.WINS;
                    intSavedGames = SaveData.saveData.WINS + SaveData.saveData.LOSS + SaveData.saveData.TIE;
                    float win = (float)intSavedWins / intSavedGames;
                    SaveData.saveData.WIN_PERCENT = win;
                }
                mobj_winner = players[1];
                if (mobj_guiScript.gbln_Playing_CPU) {
                    // Against the CPU, player 2 is shown as Cpu; otherwise its name is followed by
                    // its player number.
                    winnerMessage = "Cpu Wins" + "\r\n\r\n" + players[1].totalScore.ToString() + " to " + players[0].totalScore.ToString();
                } else {
                    winnerMessage = players[1].name + " " + players[1].playerNumber + " Wins" + "\r\n\r\n" + players[1].totalScore.ToString() + " to " + players[0].totalScore.ToString();
                }
            }
            else
            {
                // Save Stats
                if (matchOver)
                {
                    SaveData.saveData.TIE++;
                }
                mobj_winner = null;
                winnerMessage = "Tie Game " + "\r\n\r\n" + players[0].totalScore.ToString() + " to " + players[1].totalScore.ToString();
            }
            // Saved on every tally, so inning and point counts are written even when the match
            // does not reach its last inning.
            SaveData.saveData.Save();
            return winnerMessage;
        }
        catch(Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// true moves the camera to the topView transform; false returns it to the pose recorded in
    /// Start.
    /// </summary>
    public void ShowTopViewCamera(bool enable)
    {
        try
        {
            if (enable)
            {
                mainCamera.transform.position = topView.position;
                mainCamera.transform.rotation = topView.rotation;
            }
            else
            {
                mainCamera.transform.position = camStartingPosition;
                mainCamera.transform.rotation = camStartingRotation;
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Same pattern as ShowTopViewCamera, using the sideView transform.
    /// </summary>
    public void ShowSideViewCamera(bool enable)
    {
        try
        {
            if (enable)
            {
                mainCamera.transform.position = sideView.position;
                mainCamera.transform.rotation = sideView.rotation;
            }
            else
            {
                mainCamera.transform.position = camStartingPosition;
                mainCamera.transform.rotation = camStartingRotation;
            }
        }
        catch(Exception e)
        {

        }
    }

    /// <summary>
    /// Moves the active puck to Set, a state in which Update hides the arrows and the view button;
    /// it starts the CPU's shot, either at once from NextShot or three seconds later from the
    /// continue methods.
    /// </summary>
    public void PanPuck()
    {
        activePuck.GetComponent<Puck>().puckState = Puck.PuckState.Set;
    }

    /// <summary>
    /// Debug shot: reads velocity and angle from the GUI's debug text and returns with the game
    /// unchanged if either fails float parsing; otherwise it resets to a new game with player 1
    /// leading and fires that player's first puck with the parsed values.
    /// </summary>
    public void ShootPuck()
    {
        bool isNumeric = false;
        string velString = string.Empty;
        string angleString = string.Empty;

        float velocity = 0f;
        float angle = 0f;

        velString = mobj_guiScript.GetDebugInfo("VelocityText");
        angleString = mobj_guiScript.GetDebugInfo("AngleText");

        isNumeric = float.TryParse(velString, out velocity);
        if (!isNumeric) {
            return;
        }

        isNumeric = float.TryParse(angleString, out angle);
        if (!isNumeric) {
            return;
        }
        
        ResetPucks(false);
        DecideLeadoffShooter(players[0]);
        activePuck.GetComponent<Puck>().DebugShoot(velocity, angle);
    }

    /// <summary>
    /// Lowers shadow distance from Start's 50 to 10 and turns off shadow casting and receiving on
    /// every MeshRenderer under the BarScene object.
    /// </summary>
    private void SetShadowMap()
    {
        UnityEngine.QualitySettings.shadowDistance = 10;

        GameObject scene = GameObject.Find("BarScene");
        MeshRenderer[] renderers = scene.GetComponentsInChildren<MeshRenderer>();
        for(int i = 0; i < renderers.Length; i++)
        {
            renderers[i].shadowCastingMode = ShadowCastingMode.Off;
            renderers[i].receiveShadows = false;
        }
    }
}
