/*
 * Runs the game headless from standard input. The constructor builds the scene with Table.Build
 * and advances one frame. Main then prints the first screen and passes each line to Run until
 * input ends or Engine.hasQuit is set. Run turns a command into the field edits and calls that a
 * player's clicks would make, advances the engine, and returns Screen's text dump of the visible
 * canvases, camera and pucks. Drag and Hold move the mouse frame by frame, with the mouse's x and
 * y carrying the table's x and z.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: loads the scene and plays it, one typed command a line. Each command does what a
/// user's hand would do, runs frames until its time is up, then shows the screen.
/// </summary>
public class Host
{
    public readonly GameManager game;

    public Host()
    {
        game = Table.Build();
        Engine.Frame();
    }

    public static void Main()
    {
        Host host = new Host();
        Console.WriteLine(host.Screen());
        string line;
        while (!Engine.hasQuit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(host.Run(line));
        }
    }

    /// <summary>
    /// Does one command and returns the screen after it.
    /// </summary>
    public string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the first becomes an invariant-culture float, or NaN if it is not a
        // number, so the count always equals the number of argument words. For example, "hold left
        // 2" gives two numbers and passes the guard below, while a wrong count sends the command
        // to the help text.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        GUIScript gui = game.mobj_guiScript;
        switch (words.Length == 0 ? string.Empty : words[0])
        {
            case "name":
                // The words after "name", rejoined with single spaces, become the username before
                // SubmitUsername reads the field.
                gui.mobj_usernameField.text = string.Join(" ", words.Skip(1));
                gui.SubmitUsername();
                break;
            case "innings":
                // The settings canvas is enabled first, as a player would open it, before the
                // field is filled and saved.
                gui.EnableUI(whichCanvas.settings);
                gui.mobj_inningsField.text = words.Length > 1 ? words[1] : string.Empty;
                gui.SaveSettings();
                break;
            case "stats":
                gui.ShowStats();
                break;
            case "reset":
                gui.ResetStats();
                break;
            case "start":
                game.StartGame();
                break;
            case "continue":
                game.ContinueGameClick();
                break;
            case "home":
                game.ReturnToHomeClick();
                break;
            case "view":
                game.ViewTableClick();
                break;
            // Commands that run their own frames return early and skip the shared frame after the
            // switch.
            case "drag" when numbers.Length == 5:
                Drag(new Vector3(numbers[0], numbers[1], 0f), new Vector3(numbers[2], numbers[3], 0f), numbers[4]);
                return Screen();
            case "hold" when numbers.Length == 2:
                // Any side word other than "left" picks the right arrow, and numbers[1] is the
                // seconds.
                Hold(words[1] == "left" ? game.leftArrow : game.rightArrow, numbers[1]);
                return Screen();
            case "debug":
                // Two empty strings are appended so that a missing velocity or angle leaves its
                // field empty instead of indexing past the array.
                string[] typed = words.Skip(1).Concat(new[] { string.Empty, string.Empty }).ToArray();
                InputField[] fields = gui.mobj_canvases[(int)whichCanvas.debug].GetComponentsInChildren<InputField>(true);
                fields.First(f => f.name == "VelocityText").text = typed[0];
                fields.First(f => f.name == "AngleText").text = typed[1];
                game.ShootPuck();
                break;
            case "wait" when numbers.Length == 1:
                Engine.Run(numbers[0]);
                return Screen();
            case "escape":
                Input.SetKey(KeyCode.Escape, true);
                Engine.Frame();
                Input.SetKey(KeyCode.Escape, false);
                return Screen();
            default:
                // No frame runs here, and the help text is returned in place of the screen.
                return "commands: name TEXT, innings N, stats, reset, start, continue, home, view, drag X1 Z1 X2 Z2 SECONDS, hold left|right SECONDS, debug VELOCITY ANGLE, wait SECONDS, escape";
        }
        Engine.Frame();
        return Screen();
    }

    /// <summary>
    /// Presses the mouse at from, moves it to to over the seconds, and lets go.
    /// </summary>
    private void Drag(Vector3 from, Vector3 to, float seconds)
    {
        Input.SetMouse(from, true);
        Engine.Frame();
        // If Time.deltaTime were 0.02, 0.5 seconds gives 25 frames with the mouse at from + (to -
        // from) × i / 25, so the last move lands exactly on to. At least one frame always runs.
        int frames = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
        for (int i = 1; i <= frames; i++)
        {
            Input.SetMouse(Vector3.Lerp(from, to, (float)i / frames), true);
            Engine.Frame();
        }
        Input.SetMouse(to, false);
        Engine.Frame();
    }

    /// <summary>
    /// Holds the mouse on the arrow, following it as it moves, for the seconds.
    /// </summary>
    private void Hold(GameObject arrow, float seconds)
    {
        // The deadline is in game time, and the quit check ends the loop if a frame quits the
        // game.
        float end = Time.time + seconds;
        while (Time.time < end && !Engine.hasQuit)
        {
            Input.SetMouse(new Vector3(arrow.transform.position.x, arrow.transform.position.z, 0f), true);
            Engine.Frame();
        }
        // Letting go where the mouse last was keeps the release on the arrow.
        Input.SetMouse(Input.mousePosition, false);
        Engine.Frame();
    }

    /// <summary>
    /// The active canvas with its visible texts, the camera, and each visible puck.
    /// </summary>
    public string Screen()
    {
        if (Engine.hasQuit)
        {
            return "(quit)";
        }
        GUIScript gui = game.mobj_guiScript;
        string screen = string.Empty;
        for (int i = 0; i < gui.mobj_canvases.Length; i++)
        {
            if (gui.mobj_canvases[i] != null && gui.mobj_canvases[i].activeSelf)
            {
                screen += "screen: " + (whichCanvas)i + "\n";
                // Empty texts are left out. "\r\n" is turned into "\n" first, so each further line
                // of a text is indented once under its label.
                foreach (Text text in gui.mobj_canvases[i].GetComponentsInChildren<Text>().Where(t => t.text.Length > 0))
                {
                    screen += "  " + text.name + ": " + text.text.Replace("\r\n", "\n").Replace("\n", "\n    ") + "\n";
                }
            }
        }
        screen += "camera: " + Camera.main.transform.position + "\n";
        foreach (GameObject puck in game.pucksPlayer1.Concat(game.pucksPlayer2).Where(p => p.activeSelf))
        {
            screen += "puck " + puck.name + ": " + puck.transform.position + " " + puck.GetComponent<Puck>().puckState + "\n";
        }
        return screen.TrimEnd();
    }
}
