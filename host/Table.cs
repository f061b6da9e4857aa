/*
 * Builds the whole scene in code and returns the GameManager with its references filled in. Build
 * opens a new scene and names the layers before anything else. It then places the camera and its
 * path, the table's boxes, the game's transforms and pucks, the audio and the crowd, and finally
 * the screens. Every object comes from Make, which sets the name, tag, position and optional
 * parent, and Box, Fan, Pucks and Screens are all built on it. Shapes are given by centre and
 * size, so the table's parts meet edge to edge, as worked out below.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds, in code, the objects that the engine's scene would hold: the table along z, from
/// behind the throw line at z = -11 to the far edge at z = 9, with its zones, gutters and walls,
/// the pucks, the camera, the crowd, the sounds and the screens. Meshes and sounds are blank
/// placeholders.
/// </summary>
public static class Table
{
    public const int SCORING_LAYER = 8;

    public static GameManager Build()
    {
        SceneManager.NewScene();
        // Layer names are set before any object asks for them. Naming layer 8 "Scoring" makes
        // LayerMask.NameToLayer("Scoring") return 8, the layer the zone boxes are given below.
        LayerMask.layerNames[0] = "Default";
        LayerMask.layerNames[SCORING_LAYER] = "Scoring";

        GameObject camera = Make("Main Camera", new Vector3(0f, 1.5f, -10.5f), "MainCamera");
        camera.AddComponent<Camera>();
        // A 30-degree turn about x takes the forward direction (0, 0, 1) to about (0, -0.5, 0.87),
        // so the camera looks down the table.
        camera.transform.rotation = Quaternion.AngleAxis(30f, Vector3.right);
        CameraPathAnimator path = Make("StartingCameraPath", Vector3.zero, "StartingCameraPath").AddComponent<CameraPathAnimator>();
        path.animationObject = camera.transform;
        // The last point is a copy of the camera's current position, so the path ends at the spot
        // where the camera was placed.
        path.points = new[] { new Vector3(0f, 4f, 9f), new Vector3(0f, 3f, 0f), camera.transform.position };
        path.duration = 4f;

        Make("AimRestriction", new Vector3(0f, 0f, -9f));
        // The surface is centred at z = -1 with a length of 20, so it spans z from -11 to 9. Its
        // top is at y = 0 (centre -0.05, height 0.1).
        BoxCollider surface = Box("PlaySurface", new Vector3(0f, -0.05f, -1f), new Vector3(3f, 0.1f, 20f));
        surface.material = new PhysicMaterial();
        // The zones sit 0.1 lower and tile z without gaps: FoulArea runs from -8 to 3, Score1 from
        // 3 to 5.5, Score2 from 5.5 to 7.5 and Score3 from 7.5 to 9, ending at the surface's far
        // edge. Being on layer 8, they can be raycast with a mask of that layer alone, which
        // passes over the surface on layer 0.
        Box("FoulArea", new Vector3(0f, -0.15f, -2.5f), new Vector3(3f, 0.1f, 11f)).gameObject.layer = SCORING_LAYER;
        Box("Score1", new Vector3(0f, -0.15f, 4.25f), new Vector3(3f, 0.1f, 2.5f)).gameObject.layer = SCORING_LAYER;
        Box("Score2", new Vector3(0f, -0.15f, 6.5f), new Vector3(3f, 0.1f, 2f)).gameObject.layer = SCORING_LAYER;
        Box("Score3", new Vector3(0f, -0.15f, 8.25f), new Vector3(3f, 0.1f, 1.5f)).gameObject.layer = SCORING_LAYER;
        // The gutters lie at y = -0.45, below the table. The side gutters cover x from 1.5 to 2 on
        // each side, just past the surface's half-width of 1.5, and the end gutter covers z from 9
        // to 10. The walls begin where the gutters stop, at x ±2 to ±2.2 and z 10 to 10.2.
        Box("GutterEnd", new Vector3(0f, -0.45f, 9.5f), new Vector3(4f, 0.1f, 1f)).gameObject.tag = "Gutter";
        Box("GutterLeft", new Vector3(-1.75f, -0.45f, -1f), new Vector3(0.5f, 0.1f, 20f)).gameObject.tag = "Gutter";
        Box("GutterRight", new Vector3(1.75f, -0.45f, -1f), new Vector3(0.5f, 0.1f, 20f)).gameObject.tag = "Gutter";
        Box("WallEnd", new Vector3(0f, 0f, 10.1f), new Vector3(4.4f, 1f, 0.2f)).gameObject.tag = "Wall";
        Box("WallLeft", new Vector3(-2.1f, 0f, -0.5f), new Vector3(0.2f, 1f, 21f)).gameObject.tag = "Wall";
        Box("WallRight", new Vector3(2.1f, 0f, -0.5f), new Vector3(0.2f, 1f, 21f)).gameObject.tag = "Wall";

        GameManager game = Make("GameManager", Vector3.zero).AddComponent<GameManager>();
        // The spawn point at z = -9 matches AimRestriction and the pucks' starting spot. Its y of
        // 0.02 is half a puck's height, so a puck placed there rests on the surface top at y = 0.
        game.spawnPoint = Make("SpawnPoint", new Vector3(0f, 0.02f, -9f)).transform;
        game.tableEdge = Make("TableEdge", new Vector3(0f, 0f, 9f)).transform;
        game.topView = Make("TopView", new Vector3(0f, 14f, 0f)).transform;
        game.sideView = Make("SideView", new Vector3(5f, 3f, 0f)).transform;
        game.cameraFollowOffset = new Vector3(0f, 1.5f, -1.5f);
        game.playSurface = surface;
        game.shuffleBoard_Base = new PhysicMaterial { dynamicFriction = 0.08f, staticFriction = 0.1f };
        game.frictionAdjustment = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 0.2f), new Keyframe(1f, 2f));
        game.leftArrow = Box("ArrowLeft", Vector3.zero, new Vector3(0.2f, 0.04f, 0.2f)).gameObject;
        game.rightArrow = Box("ArrowRight", Vector3.zero, new Vector3(0.2f, 0.04f, 0.2f)).gameObject;
        game.leftArrow.tag = game.rightArrow.tag = "Arrow";
        // The arrows are buttons over the table: their boxes stand above the pucks.
        game.leftArrow.GetComponent<BoxCollider>().center = game.rightArrow.GetComponent<BoxCollider>().center = new Vector3(0f, 0.2f, 0f);
        game.leftArrow.SetActive(false);
        game.rightArrow.SetActive(false);
        game.pucksPlayer1 = Pucks("PuckPlayer1");
        game.pucksPlayer2 = Pucks("PuckPlayer2");

        Make("SaveData", Vector3.zero).AddComponent<SaveData>();
        Make("Logger", Vector3.zero).AddComponent<Logger>();
        AudioManager audio = Make("AudioManager", Vector3.zero).AddComponent<AudioManager>();
        audio.mobj_audioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.mobj_cheering = new AudioClip { name = "Cheering" };
        audio.mobj_hitPuck = new AudioClip { name = "HitPuck" };
        audio.mobj_hitGutter = new AudioClip { name = "HitGutter" };
        audio.mobj_hitWall = new AudioClip { name = "HitWall" };
        CrowdScript crowd = Make("Crowd", Vector3.zero).AddComponent<CrowdScript>();
        crowd.mobj_team1 = new[] { Fan("Team1Fan1"), Fan("Team1Fan2") };
        crowd.mobj_team2 = new[] { Fan("Team2Fan1"), Fan("Team2Fan2") };

        game.mobj_guiScript = Screens();
        return game;
    }

    private static GameObject Make(string name, Vector3 position, string tag = "Untagged", GameObject parent = null)
    {
        GameObject o = new GameObject(name);
        o.tag = tag;
        o.transform.position = position;
        o.transform.parent = parent == null ? null : parent.transform;
        return o;
    }

    private static BoxCollider Box(string name, Vector3 position, Vector3 size)
    {
        BoxCollider box = Make(name, position).AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    private static Animation Fan(string name)
    {
        return Make(name, Vector3.zero).AddComponent<Animation>();
    }

    /// <summary>
    /// Four pucks of radius 0.15: a mesh collider while moving, a sphere collider once stopped.
    /// </summary>
    private static List<GameObject> Pucks(string tag)
    {
        List<GameObject> pucks = new List<GameObject>();
        // Each player gets four pucks, named tag_1 to tag_4 and carrying the player's tag, all
        // starting together at (0, 0.02, -9).
        for (int i = 1; i <= 4; i++)
        {
            GameObject puck = Make(tag + "_" + i, new Vector3(0f, 0.02f, -9f), tag);
            puck.AddComponent<Rigidbody>();
            // The mesh holds only bounds 0.3 wide and 0.04 high, which is all the mesh collider
            // reads. The sphere's radius of 0.15 matches that width.
            puck.AddComponent<MeshCollider>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.04f, 0.3f)) };
            puck.AddComponent<SphereCollider>().radius = 0.15f;
            puck.AddComponent<Puck>();
            pucks.Add(puck);
        }
        return pucks;
    }

    /// <summary>
    /// One canvas per screen that the game shows, with its texts and fields.
    /// </summary>
    private static GUIScript Screens()
    {
        GUIScript gui = Make("GUI", Vector3.zero).AddComponent<GUIScript>();
        foreach (whichCanvas screen in new[] { whichCanvas.title, whichCanvas.ingame, whichCanvas.username, whichCanvas.settings, whichCanvas.winner, whichCanvas.stats, whichCanvas.debug })
        {
            // Each canvas is stored at the index of its whichCanvas value, which Host uses to read
            // it back. Each starts inactive, so no screen shows until one is enabled.
            gui.mobj_canvases[(int)screen] = Make(screen + "Canvas", Vector3.zero);
            gui.mobj_canvases[(int)screen].SetActive(false);
        }
        gui.mobj_titleText = Label(whichCanvas.title, "Title", "Shuffleboard");
        gui.mobj_inningText = Label(whichCanvas.ingame, "Inning", string.Empty);
        gui.mobj_scoreTexts = new[] { Label(whichCanvas.ingame, "Player1Score", "0"), Label(whichCanvas.ingame, "Player2Score", "0") };
        gui.mobj_turnText = Label(whichCanvas.ingame, "Turn", string.Empty);
        gui.mobj_messageText = Label(whichCanvas.ingame, "Message", string.Empty);
        gui.mobj_viewButton = Label(whichCanvas.ingame, "ViewButton", "View Table").gameObject;
        Label(whichCanvas.username, "Prompt", "Choose a username");
        gui.mobj_usernameField = Field(whichCanvas.username, "UsernameField");
        Label(whichCanvas.settings, "Prompt", "Innings per match");
        gui.mobj_inningsField = Field(whichCanvas.settings, "InningsField");
        gui.mobj_winnerText = Label(whichCanvas.winner, "Result", string.Empty);
        gui.mobj_statsText = Label(whichCanvas.stats, "Stats", string.Empty);
        // These two fields are not stored on the GUI; Host finds them by these exact names on the
        // debug canvas.
        Field(whichCanvas.debug, "VelocityText");
        Field(whichCanvas.debug, "AngleText");
        return gui;

        // Label and Field read gui.mobj_canvases, so they must only be called after the loop above
        // has filled it.
        Text Label(whichCanvas screen, string name, string text)
        {
            Text label = Make(name, Vector3.zero, "Untagged", gui.mobj_canvases[(int)screen]).AddComponent<Text>();
            label.text = text;
            return label;
        }

        InputField Field(whichCanvas screen, string name)
        {
            return Make(name, Vector3.zero, "Untagged", gui.mobj_canvases[(int)screen]).AddComponent<InputField>();
        }
    }
}
