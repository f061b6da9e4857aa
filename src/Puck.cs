using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// A shuffleboard puck thrown by a player or the cpu.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof (MeshCollider))]
[RequireComponent (typeof (SphereCollider))]
public class Puck : MonoBehaviour
{
    #region Constructor

    #region Enums

    /// <summary>
    /// Puck States
    /// </summary>
    public enum PuckState
    {
        /// <summary>
        /// Player flow is Resting, then Aiming, then Sliding, then Stopped. CPU flow is Set, then
        /// Pan, then Throw, then AutoShot, then Sliding, then Stopped.
        /// </summary>
        Resting,
        Aiming,
        Sliding,
        AutoShot,
        Pan,
        Set,
        Throw,
        Stopped,
    }

    #endregion

    #region Fields with properties

    /// <summary>
    /// The List of times and positions.
    /// </summary>
    private List<PositionWithTime> trackedPositions = new List<PositionWithTime>();

    /// <summary>
    /// Were not recording every frame or that may cause throw errors
    /// Spaces the recording out just a little bit.
    /// </summary>
    private float timeBetweenChecks = 0.02f;

    /// <summary>
    /// Distance in the y direction.  How far below puck the ray shoots.
    /// </summary>
    public float distanceToBase = 0.025f;

    /// <summary>
    /// The puck's y position when aiming.
    /// </summary>
    private float offset;

    /// <summary>
    /// The Puck's State.
    /// </summary>
    private PuckState _puckState;

    /// <summary>
    /// The start time for forward motion.
    /// </summary>
    private float startTimeForward;

    /// <summary>
    /// The end time for forward motion.
    /// </summary>
    private float endTimeForward;

    /// <summary>
    /// The distance moved forward.
    /// </summary>
    private float distanceMovedForward;

    /// <summary>
    /// The start position for forward motion.
    /// </summary>
    private Vector3 startPositionForward;

    /// <summary>
    /// The end position for forward motion.
    /// </summary>
    private Vector3 endPositionForward;

    /// <summary>
    /// The previous position.
    /// </summary>
    private Vector3 previousPosition;

    /// <summary>
    /// True while the drag keeps moving toward +z; startPositionForward and startTimeForward are
    /// only set on the false-to-true change.
    /// </summary>
    private bool movingForward;

    /// <summary>
    /// The random PosX value when on cpu.
    /// </summary>
    private float cpuRandStartPos;

    /// <summary>
    /// The random RotY value when in cpu.
    /// </summary>
    private float cpuRandStartRot;

    /// <summary>
    /// Am I controlled by the cpu.
    /// </summary>
    public bool playingCpuEnabled;

    /// <summary>
    /// The initial State Velocity
    /// </summary>
    public Vector3 initVel;

    /// <summary>
    /// The initial angular velocity
    /// </summary>
    public Vector3 initAnglularVelocity;

    /// <summary>
    /// Counts the back and forth moves of a cpu throw so the puck is released
    /// after one swing.
    /// </summary>
    private int counter;

    /// <summary>
    /// The box to keep the players from leaving the playable area.
    /// </summary>
    private Vector3 aimBox;

    /// <summary>
    /// Used when determining the edge of the table.
    /// </summary>
    private Vector3 tableEdge;

    /// <summary>
    /// The current Puck's RigidBody.
    /// </summary>
    private Rigidbody _rigidbody;

    /// <summary>
    /// The Puck's MeshCollider.
    /// </summary>
    private MeshCollider _meshCollider;

    /// <summary>
    /// The Puck's SphereCollider.
    /// </summary>
    private SphereCollider _sphereCollider;

    #endregion

    #region Private constants

    /// <summary>
    /// The speed for the puck for cpu movement.
    /// </summary>
    private float speed = 2.8f;

    /// <summary>
    /// The Scoring Layer for the Mint Table.
    /// </summary>
    private LayerMask mint_scoringLayer = 0;

    /// <summary>
    /// The puck radius
    /// </summary>
    private float puckRadius = .15f;

    /// <summary>
    /// The pan Speed for a player.
    /// </summary>
    private Vector3 panSpeed = new Vector3(0.75f , 0 ,0);

    /// <summary>
    /// When true the puck is moving forward.
    /// </summary>
    private bool direction = true;

    #endregion

    #endregion

    #region Class implementation

    #region Properties

    /// <summary>
    /// Gets or sets the state of the puck.
    /// </summary>
    /// <value>
    /// The state of the puck.
    /// </value>
    public PuckState puckState
    {
        get
        {
            return _puckState;
        }

        set
        {
            _puckState = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [foul].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [foul]; otherwise, <c>false</c>.
    /// </value>
    public bool Foul { get; set; }

    /// <summary>
    /// Gets or sets the score.
    /// </summary>
    /// <value>
    /// The score.
    /// </value>
    public int Score { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Awakes this instance.
    /// </summary>
    void Awake()
    {
        try
        {
            // Gets the scoring layer of the Minit Table.
            mint_scoringLayer = LayerMask.NameToLayer("Scoring");
            // Converts the layer index to a one-bit mask for raycasts; if the layer name is
            // missing, NameToLayer returns -1 and the mask becomes 1<<-1.
            mint_scoringLayer = 1 << mint_scoringLayer;

            // Find the aim boundary.
            aimBox = GameObject.Find("AimRestriction").transform.position;

            // Find Table Edge
            tableEdge = GameObject.Find("TableEdge").transform.position;

            _rigidbody = GetComponent<Rigidbody>();
            _meshCollider = GetComponent<MeshCollider>();
            _sphereCollider = GetComponent<SphereCollider>();
        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Pans the resting puck sideways while an arrow is held.
    /// </summary>
    void FixedUpdate()
    {
        RaycastHit hit;
        switch (_puckState)
        {
            case PuckState.AutoShot:
                break;
            case PuckState.Resting:
                {
                    // Done step by step for readability sake.
                    if (_puckState == PuckState.Resting)
                    {
                        if (Input.GetMouseButton(0))
                        {
                            // Pans only while the mouse is on an arrow; an arrow whose name
                            // contains "Left" moves the puck toward -x.
                            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                            {
                                if (hit.collider.gameObject.tag == "Arrow")
                                {
                                    transform.position += (hit.collider.gameObject.name.Contains("Left") ? -panSpeed : panSpeed) * Time.deltaTime;
                                    // Same bounds as aiming: ±1.269 on x, and -1.61 to +1.0 on z,
                                    // around the aim box.
                                    transform.position = new Vector3(Mathf.Clamp(transform.position.x, aimBox.x - 1.269f, aimBox.x + 1.269f),
                                        transform.position.y,
                                        Mathf.Clamp(transform.position.z, aimBox.z - 1.61f, aimBox.z + 1.0f));
                                }
                            }
                        }
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }


    /// <summary>
    /// Update puck state and movement.
    /// </summary>
    void Update()
    {
        RaycastHit hit;

        float vel;
        switch (_puckState)
        {
            // Puck is at rest.  Check for Input.
            case PuckState.Resting:
                {
                    if (Input.GetMouseButton(0))
                    {
                        // Player 2 ignores mouse input while the CPU controls it.
                        if (gameObject.tag == "PuckPlayer2" && playingCpuEnabled)
                        {
                            return;
                        }
                        // Only a click on this puck starts aiming; the first tracked sample is
                        // recorded here.
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.collider.gameObject == gameObject)
                        {
                            offset = transform.position.y;
                            _puckState = PuckState.Aiming;
                            movingForward = false;

                            Cursor.visible = false;

                            trackedPositions.Add(new PositionWithTime(transform.position, Time.time));
                        }
                    }
                    break;
                }

            // User Aiming.  
            case PuckState.Aiming:
                {
                    if (Input.GetMouseButton(0))
                    {
                        // Updates puck to follow mouse.
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                        {
                            // Y is held at the height recorded when aiming began, so the puck
                            // slides flat under the cursor.
                            transform.position = new Vector3(hit.point.x, offset, hit.point.z);

                            // Constrain puck to within the aim box boundaries.
                            transform.position = new Vector3(Mathf.Clamp(transform.position.x, aimBox.x - 1.269f, aimBox.x + 1.269f),
                                transform.position.y,
                                Mathf.Clamp(transform.position.z, aimBox.z - 1.61f, aimBox.z + 1.0f));
                        }
                        // Checks for forward movement towards puck tray.
                        if (trackedPositions.Last().Position.z < transform.position.z)
                        {
                            // When movement is forward set start position if not already set.
                            if (!movingForward)
                            {
                                movingForward = true;
                                startPositionForward = transform.position;
                                startTimeForward = Time.time;
                            }
                        }
                        else
                        {
                            // If not moving forward, reset position.
                            movingForward = false;
                            trackedPositions.Clear();
                            trackedPositions.Add(new PositionWithTime(transform.position, Time.time));
                        }

                        // Add new position every timeBetweenChecks seconds.
                        if (trackedPositions.Last().Time < Time.time - timeBetweenChecks)
                        {
                            trackedPositions.Add(new PositionWithTime(transform.position, Time.time));
                        }
                    }
                    // When player releases mouse setup throw.
                    if (Input.GetMouseButtonUp(0))
                    {
                        // If moving forward then calculate puck velocity.
                        if (movingForward)
                        {
                            endPositionForward = transform.position;
                            endTimeForward = Time.time;

                            // Check if player fired puck.
                            if (endPositionForward != startPositionForward)
                            {
                                // Calculate puck velocity direction.
                                initVel = CalculateVelocity();
                                // Apply velocity direction, and max velocity clamped to 15.
                                _rigidbody.velocity = initVel.normalized * Mathf.Clamp(initVel.magnitude, 0, 15);

                                StartRandomSpin();

                                if (gameObject.tag == "PuckPlayer1")
                                {
                                    int shots = SaveData.saveData.TOTAL_SHOTS + 1;
                                    float avgVelocity = SaveData.saveData.AVG_VELOCITY;
                                    // A stored NaN average would poison every later average, so it
                                    // is reset to zero.
                                    if (float.IsNaN(avgVelocity))
                                    {
                                        SaveData.saveData.AVG_VELOCITY = 0f;
                                        avgVelocity = 0f;
                                    }
                                    // Running mean of forward speed: with a previous average of 6
                                    // over 3 shots and a new speed of 10, the result is (6·3+10)/4
                                    // = 7.
                                    avgVelocity = ((avgVelocity * (shots - 1)) + _rigidbody.velocity.z) / shots;

                                    SaveData.saveData.AVG_VELOCITY = avgVelocity;
                                    SaveData.saveData.TOTAL_SHOTS = shots;
                                }

                                // Update current game state to sliding.
                                _puckState = PuckState.Sliding;
                            }
                        }
                        else
                        {
                            _puckState = PuckState.Resting;
                        }

                        Cursor.visible = true;
                    }
                    break;
                }

            ////////////////////////////////////////////////////////
            //                      CPU Player
            ////////////////////////////////////////////////////////

            // Find pseudo random position to throw from and setup pan state.
            case PuckState.Set:
                {
                    // The target x is absolute in world space, between -1 and 1; the rotation is
                    // in degrees, between -5 and 5.
                    cpuRandStartPos = UnityEngine.Random.Range(-1.0f, 1.0f);
                    cpuRandStartRot = UnityEngine.Random.Range(-5.0f, 5.0f);
                    _puckState = PuckState.Pan;
                    break;
                }

            // Move Puck back and forth.
            case PuckState.Pan:
                {
                    // Moves toward the target side until it passes the target x, then the throw
                    // swing begins.
                    if (cpuRandStartPos >= 0)
                    {
                        transform.Translate(Vector2.right * speed * Time.deltaTime);
                        if (transform.position.x >= cpuRandStartPos)
                        {
                            _puckState = PuckState.Throw;
                        }
                    }
                    else
                    {
                        transform.Translate(-Vector2.right * speed * Time.deltaTime);
                        if (transform.position.x <= cpuRandStartPos)
                        {
                            _puckState = PuckState.Throw;
                        }
                    }
                    break;
                }

            // Move back and forth
            case PuckState.Throw:
                {
                    if (direction)
                    {
                        transform.Translate(Vector3.forward * speed * Time.deltaTime);
                    }
                    else
                    {
                        transform.Translate(-Vector3.forward * speed * Time.deltaTime);
                    }

                    // Swings between z -9.2 and -8.5; one return to -9.2 ends the swing and
                    // releases the puck.
                    if (transform.position.z >= -8.5f)
                    {
                        direction = false;
                    }

                    if (transform.position.z <= -9.2f)
                    {
                        direction = true;
                        counter++;
                    }

                    if (counter > 0)
                    {
                        counter = 0;
                        _puckState = PuckState.AutoShot;
                    }

                    break;
                }

            // Calculate puck angle and velocity then apply movement.
            case PuckState.AutoShot:
                {
                    // Randomize puck angle.
                    transform.Rotate(Vector3.up, cpuRandStartRot);
                    // CPU shot speeds are random between 4.7 and 6.3, much lower than the player
                    // cap of 15.
                    vel = UnityEngine.Random.Range(4.7f, 6.3f);
                    initVel = transform.forward * vel;
                    _rigidbody.velocity = initVel;

                    StartRandomSpin();

                    _puckState = PuckState.Sliding;
                    break;
                }

            // Player has fired the puck and will remain in this state till it comes to a stop.
            case PuckState.Sliding:
                {
                    // Stops the puck once it is nearly still.
                    if (_rigidbody.velocity.magnitude < _rigidbody.sleepThreshold+.005)
                    {
                        _rigidbody.velocity = Vector3.zero;
                        _rigidbody.angularVelocity = Vector3.zero;

                        // Sets rigidybody to sleep and then updates game state.
                        _rigidbody.Sleep();
                    }

                    if (_rigidbody.IsSleeping())
                    {
                        _meshCollider.enabled = false;
                        // The puck is locked to the table plane while stopped.
                        _rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX;

                        // Enables the spherecollider and the Puck is stopped.  After this all that should be left
                        // is update the score.
                        _sphereCollider.enabled = true;
                        _puckState = PuckState.Stopped;
                        // Scoring happens once, in the frame the puck becomes Stopped.
                        CheckForScore();
                    }
                    else
                    {
                        // Spin fades in proportion to linear speed, so the puck stops turning as
                        // it stops sliding.
                        _rigidbody.angularVelocity = initAnglularVelocity * _rigidbody.velocity.magnitude;
                    }
                    break;
                }

                // This is the state once the puck stops.  Frees the puck again when
                // it is knocked off the table.
            case PuckState.Stopped:
                {
                    // if there's nothing underneath us
                    if (!Physics.Raycast(transform.position, -Vector3.up, distanceToBase))
                    {
                        // Stop having the puck on an axis.
                        _rigidbody.constraints = RigidbodyConstraints.None;
                        _sphereCollider.enabled = false;
                        _meshCollider.enabled = true;
                    }
                    break;
                }
            default:
                break;
        }

    }

    /// <summary>
    /// Calculates the throw velocity from the forward motion.
    /// </summary>
    /// <returns>
    /// Returns a velocity based on the direction puck is sliding.
    /// </returns>
    private Vector3 CalculateVelocity()
    {
        // Mean velocity over the forward stroke; equal start and end times would divide by zero,
        // but the caller rules that out only for equal positions.
        return (endPositionForward - startPositionForward) / (endTimeForward - startTimeForward);
    }

    /// <summary>
    /// Method to apply a random spin on the puck.
    /// Used in most cases.  For better consitency use less magnitude.
    /// </summary>
    private void StartRandomSpin()
    {
        // The integer Range overload gives whole values from -10 to 9 in degrees per second about
        // y.
        initAnglularVelocity = new Vector3(0, UnityEngine.Random.Range(-10, 10), 0);
        _rigidbody.angularVelocity = initAnglularVelocity;
        _rigidbody.angularDrag = .01f;
    }

    /// <summary>
    /// Called when puck has a collision.
    /// </summary>
    /// <param name="other">Auto generated collision info.</param>
    void OnCollisionEnter(Collision other)
    {
        try
        {
            if (other.gameObject.tag.Contains("Puck"))
            {
                AudioManager.audioManager.PlayHitPuck(other.relativeVelocity.magnitude);
                // Only player 1 collisions at a relative speed of at least 1 update stats and
                // trigger applause.
                if (gameObject.tag == "PuckPlayer1")
                {
                    if (other.relativeVelocity.magnitude >= 1.0f)
                    {
                        CrowdScript.crowdScript.Cheer(Mode.ApplauseTeam1, false);
                        SaveData.saveData.COLLISIONS += 1;
                    }
                }
            }
            else if (other.gameObject.tag == "Gutter")
            {
                AudioManager.audioManager.PlayHitGutter(other.relativeVelocity.magnitude);
                if (gameObject.tag == "PuckPlayer1")
                {
                    if (other.relativeVelocity.magnitude >= 1)
                    {
                        SaveData.saveData.GUTTER += 1;
                    }
                }
                // Any gutter hit returns the crowd to idle, whichever puck made it.
                CrowdScript.crowdScript.Cheer(Mode.Idle, false);
            }
            else if (other.gameObject.tag == "Wall")
            {
                AudioManager.audioManager.PlayHitWall(other.relativeVelocity.magnitude);
            }
        }
        catch (Exception)
        {
            
        }
    }

    /// <summary>
    /// Checks which scoring zone the puck rests on and sets its score.
    /// </summary>
    public void CheckForScore()
    {
        int rayLength = 5;
        string hitName = null;
        try
        {
            RaycastHit hit;
            Ray ray = new Ray(transform.position, Vector3.down);
            // Zone names are matched on their first six characters; a name shorter than six throws
            // and leaves the score unchanged.
            if (Physics.Raycast(ray, out hit, rayLength, mint_scoringLayer))
            {
                hitName = hit.collider.name;
                hitName = hitName.Substring(0, 6);

                switch (hitName)
                    {
                       case "Score1":
                            Score = 1;
                            break;
                       case "Score2":
                            Score = 2;
                            break;
                       case "Score3":
                            // The Score3 zone is worth 4 when the centre is within one puck radius
                            // (0.15) of the table edge z.
                            if (transform.position.z > tableEdge.z - puckRadius)
                            {
                                Score = 4;
                            }
                            else
                            {
                                Score = 3;
                            }
                            break;
                        default:
                            // A scoring-layer hit with an unrecognised name is a foul, and Score
                            // keeps its previous value.
                            Foul = true;
                            break;
                    }
            }
            else
            {
                // With nothing on the scoring layer within 5 units below, the puck scores zero.
                Score = 0;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Gets the final score for the puck.
    /// </summary>
    /// <returns>The final score.</returns>
    public int GetFinalScore()
    {
        int tempScore = 0;
        // A one-unit ray, shorter than in CheckForScore; an unrecognised zone scores 0 here and is
        // not a foul.
        int rayLength = 1;
        string hitName = null;

        try
        {
            RaycastHit hit;
            Ray ray = new Ray(transform.position, Vector3.down);
            if (Physics.Raycast(ray, out hit, rayLength, mint_scoringLayer))
            {
                hitName = hit.collider.name;
                hitName = hitName.Substring(0, 6);

                switch (hitName)
                {
                    case "Score1":
                        tempScore += 1;
                        break;
                    case "Score2":
                        tempScore += 2;
                        break;
                    case "Score3":
                        if (transform.position.z > tableEdge.z - puckRadius)
                        {
                            tempScore += 4;
                        }
                        else
                        {
                            tempScore += 3;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                tempScore = 0;
            }
            return tempScore;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Did this so I could simulate cpu throws.  But I made this old school so needs work
    /// if were using it.
    /// </summary>
    /// <param name="velocity">Velocity in y direction.</param>
    /// <param name="angle">Angle to rotate puck.</param>
    public void DebugShoot(float velocity, float angle)
    {
        // Bypasses aiming and spin: sets the heading and speed directly, then hands over to the
        // sliding stop logic.
        transform.Rotate(Vector3.up, angle);
        _rigidbody.velocity = transform.forward * velocity;
        _puckState = PuckState.Sliding;
    }

#endregion

    #endregion

}
