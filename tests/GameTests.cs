/*
 * Each test plays the game through a Host by sending it text commands and reading back the screen
 * text it prints, then checks the scene objects, the SaveData stats and the files those commands
 * leave behind. The helpers build on each other: NewHost makes a bare host, Started adds a name
 * and presses start, and WaitFor and PlayInning step the game clock until a wanted screen or tally
 * appears. Sound and crowd cues go to the console, so the constructor captures Console output in a
 * buffer that the tests search. Dispose puts the real console writer back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's jobs, played through the host's scene as a user would, each in a fresh data folder.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// Gathers every console line written during the test, including lines from more than one host
    /// in the same test, so later checks search the whole run.
    /// </summary>
    private readonly StringWriter mobj_output = new StringWriter();
    private readonly TextWriter mobj_console = Console.Out;

    public GameTests()
    {
        // Pointing the config home at a new temp folder makes each test begin with no stats or
        // prefs file, which the first-start test depends on.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(mobj_output);
    }

    public void Dispose()
    {
        // Without this restore, later tests would write into this test's buffer after it is gone.
        Console.SetOut(mobj_console);
    }

    /// <summary>
    /// Both the game and the tests read and write the stats as text in this file under the
    /// persistent data folder.
    /// </summary>
    private static string StatsFile { get { return Application.persistentDataPath + "/stats.data"; } }

    /// <summary>
    /// A host outside xunit's synchronization context, which would wait for the logger's
    /// background worker to end.
    /// </summary>
    private static Host NewHost()
    {
        SynchronizationContext.SetSynchronizationContext(null);
        return new Host();
    }

    /// <summary>
    /// A host whose player has a name and has pressed start.
    /// </summary>
    private static Host Started()
    {
        Host host = NewHost();
        host.Run("name Ann");
        host.Run("start");
        return host;
    }

    private static Puck PuckOf(GameObject puck)
    {
        return puck.GetComponent<Puck>();
    }

    /// <summary>
    /// Runs the game until the screen shows the text, for at most the seconds.
    /// </summary>
    private static string WaitFor(Host host, string text, float seconds = 15f)
    {
        // When the text is already on screen, the loop never runs and no game time passes.
        string screen = host.Screen();
        for (float t = 0f; t < seconds && !screen.Contains(text); t += 0.1f)
        {
            // Each step moves the game clock 0.1 seconds, so the default limit of 15 seconds
            // allows about 150 steps before the last screen is returned, found or not.
            screen = host.Run("wait 0.1");
        }
        return screen;
    }

    /// <summary>
    /// Plays until the inning is tallied: player 1 throws straight down the table at each turn.
    /// </summary>
    private static void PlayInning(Host host)
    {
        // The inning counts as over only when NUM_INNINGS moves past this starting value.
        int tallied = SaveData.saveData.NUM_INNINGS;
        // The cap of 200 rounds (at most 100 seconds of waiting) keeps a stalled game from hanging
        // the test; the assertion below then reports it.
        for (int i = 0; i < 200 && SaveData.saveData.NUM_INNINGS == tallied; i++)
        {
            // Player 1 throws only when one of its pucks is active and Resting, which is when it
            // is that player's turn; otherwise half a second passes so the CPU can play.
            bool ready = host.game.pucksPlayer1.Exists(p => p.activeSelf && PuckOf(p).puckState == Puck.PuckState.Resting);
            host.Run(ready ? "drag 0 -9 0 -8.1 0.15" : "wait 0.5");
        }
        Assert.Equal(tallied + 1, SaveData.saveData.NUM_INNINGS);
    }

    [Fact]
    public void FirstStartAsksForANameThenRemembersIt()
    {
        Host host = NewHost();
        Assert.StartsWith("screen: username", host.Screen());
        // Building the host already writes the stats file with the default name, before any name
        // has been typed.
        Assert.Contains("\"PLAYER_NAME\":\"Player\"", File.ReadAllText(StatsFile));

        // An empty name leaves the player on the username screen.
        Assert.StartsWith("screen: username", host.Run("name"));
        Assert.StartsWith("screen: title", host.Run("name Ann"));
        Assert.Contains("\"PLAYER_NAME\":\"Ann\"", File.ReadAllText(StatsFile));

        // A second host reads the saved name, skips the username screen and sets
        // AndroidUser.username.
        Assert.StartsWith("screen: title", NewHost().Screen());
        Assert.Equal("Ann", AndroidUser.username);
    }

    [Fact]
    public void TheInningsSettingIsKeptAndSetsTheMatchLength()
    {
        Host host = NewHost();
        host.Run("name Ann");
        // A value that is not a number is refused and the settings screen stays open.
        Assert.StartsWith("screen: settings", host.Run("innings two"));
        Assert.StartsWith("screen: title", host.Run("innings 2"));
        // The innings choice goes to playerprefs.txt rather than to the stats file.
        Assert.Contains("NUM_INN_INPUT=2", File.ReadAllText(Application.persistentDataPath + "/playerprefs.txt"));

        host.Run("start");
        PlayInning(host);
        string screen = host.Run("wait 0.1");
        Assert.StartsWith("screen: ingame", screen);
        Assert.Contains("Inning: Inning 2", screen);
        Assert.Contains("Message: Inning Change", screen);
        // Whoever leads after the first inning throws first in the next one: the CPU only if its
        // score is strictly higher, so Player 1 starts on a tie.
        Assert.Contains("Turn: " + (host.game.players[1].score > host.game.players[0].score ? "CPU" : "Player 1"), screen);
        PlayInning(host);
        Assert.StartsWith("screen: winner", host.Screen());
        // The match's record is kept once, after its last inning.
        Assert.Equal(1, SaveData.saveData.WINS + SaveData.saveData.LOSS + SaveData.saveData.TIE);
        // After one match, WINS is 1 or 0, so the win percentage must match it: 1 after a win, 0
        // after a loss or a tie.
        Assert.Equal(SaveData.saveData.WINS, SaveData.saveData.WIN_PERCENT);
        // Points are added only on a win: with WINS at 1 the total equals Ann's total score, and
        // with WINS at 0 it must stay 0.
        Assert.Equal(SaveData.saveData.WINS * host.game.players[0].totalScore, SaveData.saveData.TOTAL_POINTS);
    }

    [Fact]
    public void StartBeginsTheMatchWithPlayerOnesPuck()
    {
        Host host = Started();
        string screen = host.Screen();
        Assert.True(host.game.leftArrow.activeSelf);
        // The arrows sit 0.3 to either side of the puck's starting x, slightly in front of it at z
        // -8.6.
        Assert.Equal(new Vector3(-0.3f, 0.02f, -8.6f), host.game.leftArrow.transform.position);
        Assert.Equal(new Vector3(0.3f, 0.02f, -8.6f), host.game.rightArrow.transform.position);
        Assert.Contains("Message: Begin\n    Match", screen);
        Assert.Contains("Inning: Inning 1", screen);
        Assert.Contains("Player1Score: 0", screen);
        Assert.Contains("Player2Score: 0", screen);
        Assert.Contains("Turn: Player 1", screen);
        Assert.Contains("puck PuckPlayer1_1: (0.00, 0.02, -9.00) Resting", screen);
        // Pressing start plays a crowd animation and a cheering sound, and both show up only in
        // the captured console output.
        Assert.Contains("[crowd] Team2Fan2 plays Victory", mobj_output.ToString());
        Assert.Contains("[sound] Cheering at volume 1.00", mobj_output.ToString());
    }

    [Fact]
    public void ADragThrowsFromTheAimBoxAtNoMoreThanFifteen()
    {
        Host host = Started();
        // The first drag pulls back behind the start line; the second drag pushes forward a long
        // way in a very short time, so the throw would be faster than the limit.
        host.Run("drag 0 -9 0 -10.5 0.1");
        host.Run("drag 0 -10.5 0 -7 0.04");
        Rigidbody body = host.game.pucksPlayer1[0].GetComponent<Rigidbody>();
        // The puck is let go at z -8 even though the drag ended at -7.
        Assert.Equal(new Vector3(0f, 0.02f, -8f), body.transform.position);
        Assert.Equal(Puck.PuckState.Sliding, PuckOf(body.gameObject).puckState);
        // The speed is clamped to 15 rather than taken from the drag.
        Assert.Equal(15f, body.velocity.magnitude, 3);
        Assert.Equal(1, SaveData.saveData.TOTAL_SHOTS);
        // With a single shot, the running average is that shot's forward speed.
        Assert.Equal(body.velocity.z, SaveData.saveData.AVG_VELOCITY, 3);
    }

    [Fact]
    public void HoldingAnArrowPansThePuckNoFurtherThanTheAimBox()
    {
        Host host = Started();
        host.Run("wait 0.5");
        host.Run("hold left 3");
        Vector3 puck = host.game.pucksPlayer1[0].transform.position;
        // Three seconds of holding carry the puck to its left limit and no further; the arrow
        // stays 0.3 to its left, and the camera pans along with it.
        Assert.Equal(-1.269f, puck.x, 3);
        Assert.Equal(-9f, puck.z, 3);
        Assert.Equal(puck.x - 0.3f, host.game.leftArrow.transform.position.x, 3);
        Assert.True(Camera.main.transform.position.x < -1f);
    }

    [Theory]
    [InlineData(5f, "1 Point", 1, "TOTAL_1_POINTERS_START")]
    [InlineData(5.5f, "2 Points", 2, "TOTAL_2_POINTERS_START")]
    [InlineData(6f, "3 Pointer!", 3, "TOTAL_3_POINTERS_START")]
    [InlineData(6.48f, "Hanger!!!", 4, "TOTAL_4_POINTERS_START")]
    [InlineData(4.5f, "Foul", 0, "TOTAL_FOULS")]
    public void AStoppedPuckScoresByItsZone(float velocity, string message, int score, string counter)
    {
        Host host = Started();
        // The debug command takes a speed and an angle; an angle of 0 sends the puck straight down
        // the table, so each speed stops in one zone.
        host.Run("debug " + velocity + " 0");
        Assert.Contains("Message: " + message, WaitFor(host, "Message: " + message));
        Puck puck = PuckOf(host.game.pucksPlayer1[0]);
        Assert.Equal(score, puck.Score);
        // Only a foul, which scores 0, takes the puck off the table.
        Assert.Equal(score == 0, !puck.gameObject.activeSelf);
        // The counter is looked up by name with reflection, so each data row checks that its own
        // field went to 1.
        Assert.Equal(1, typeof(SaveData).GetField(counter).GetValue(SaveData.saveData));
        // Play passes to the CPU within 2.1 seconds of the zone message.
        Assert.Contains("Turn: CPU", host.Run("wait 2.1"));
    }

    [Fact]
    public void APuckOffTheZonesScoresNothing()
    {
        Host host = Started();
        host.Run("debug 1 0");
        string screen = WaitFor(host, "Turn: CPU");
        Assert.Equal(0, PuckOf(host.game.pucksPlayer1[0]).Score);
        // At speed 1 the puck stops at z -8.38, short of every zone, and ends Stopped rather than
        // Resting.
        Assert.Contains("puck PuckPlayer1_1: (0.00, 0.02, -8.38) Stopped", screen);
    }

    [Fact]
    public void TheCpuPansSwingsAndThrowsByItselfThenHandsBack()
    {
        Host host = Started();
        // A throw that scores 1 point ends player 1's turn.
        host.Run("debug 5 0");
        WaitFor(host, "Turn: CPU");
        Puck cpu = PuckOf(host.game.pucksPlayer2[0]);
        Assert.True(cpu.playingCpuEnabled);
        // This polls in 0.02-second steps, at most 200 of them (4 seconds), until the CPU's puck
        // is thrown.
        for (int i = 0; i < 200 && cpu.puckState != Puck.PuckState.Sliding; i++)
        {
            host.Run("wait 0.02");
        }
        // The CPU's pan and swing must stay inside these bounds, and its launch speed must land
        // close to the scoring speeds above.
        Assert.InRange(cpu.transform.position.x, -1.1f, 1.1f);
        Assert.InRange(cpu.transform.position.z, -9.3f, -9.1f);
        Assert.InRange(cpu.initVel.magnitude, 4.7f, 6.3f);
        Assert.Contains("Turn: Player 1", WaitFor(host, "Turn: Player 1"));
        // Player 1's second puck becomes active when the turn comes back.
        Assert.True(host.game.pucksPlayer1[1].activeSelf);
    }

    [Fact]
    public void CollisionsPlayTheirSoundsAndCountForPlayerOne()
    {
        Host host = Started();
        // The CPU's fourth puck is placed at the table's centre, directly in the path of a
        // straight throw, and must be knocked past z 1.
        GameObject target = host.game.pucksPlayer2[3];
        target.SetActive(true);
        target.transform.position = new Vector3(0f, 0.02f, 0f);
        host.Run("drag 0 -9 0 -8.1 0.15");
        host.Run("wait 4");
        Assert.Contains("[sound] HitPuck", mobj_output.ToString());
        Assert.Equal(1, SaveData.saveData.COLLISIONS);
        Assert.True(target.transform.position.z > 1f);

        // A second host in the same test begins a new match; the console buffer still holds the
        // first part's lines.
        host = Started();
        // At speed 8 the puck overshoots into the wall and the gutter.
        host.Run("debug 8 0");
        host.Run("wait 4");
        Assert.Contains("[sound] HitWall", mobj_output.ToString());
        Assert.Contains("[sound] HitGutter", mobj_output.ToString());
        Assert.Equal(1, SaveData.saveData.GUTTER);
    }

    [Fact]
    public void OnlyPucksBeyondTheOtherSidesBestCount()
    {
        Host host = Started();
        // Ann's 8.3 lies beyond the CPU's best puck at 7, so it scores its 3 points. Ann's puck at
        // 4 is behind 7 and adds nothing, although it still counts as a 1-pointer at the end. None
        // of the CPU's pucks pass 8.3, so the CPU scores 0.
        float[] player1 = { 8.3f, 4f, -8.4f, -8.4f };
        float[] player2 = { 7f, 6.5f, -8.4f, -8.4f };
        for (int i = 0; i < 4; i++)
        {
            host.game.pucksPlayer1[i].transform.position = new Vector3(-0.5f, 0.02f, player1[i]);
            host.game.pucksPlayer2[i].transform.position = new Vector3(0.5f, 0.02f, player2[i]);
        }
        Assert.StartsWith("Ann Wins", host.game.TallyScore());
        Assert.Equal(3, host.game.players[0].score);
        Assert.Equal(0, host.game.players[1].score);
        Assert.Equal(1, SaveData.saveData.TOTAL_1_POINTERS_END);
        Assert.Equal(1, SaveData.saveData.TOTAL_3_POINTERS_END);
    }

    [Fact]
    public void AnInningEndsOnTheWinnerScreenWithTheStatsSaved()
    {
        Host host = Started();
        PlayInning(host);
        string screen = host.Screen();
        Player ann = host.game.players[0];
        Player cpu = host.game.players[1];
        // The result label is chosen from the total scores, and equal totals give "Tie Game".
        string result = ann.totalScore > cpu.totalScore ? "Ann Wins" : ann.totalScore < cpu.totalScore ? "Cpu Wins" : "Tie Game";
        Assert.StartsWith("screen: winner\n  Result: " + result, screen);
        Assert.Contains("camera: (0.00, 14.00, 0.00)", screen);
        Assert.Equal(1, SaveData.saveData.WINS + SaveData.saveData.LOSS + SaveData.saveData.TIE);
        // The tally saves the stats file right away, with the inning count already updated.
        Assert.Contains("\"NUM_INNINGS\":1,", File.ReadAllText(StatsFile));
    }

    [Fact]
    public void TheWinnerScreenContinuesOrGoesHome()
    {
        Host host = Started();
        PlayInning(host);
        int total = host.game.players[0].totalScore;
        string screen = host.Run("continue");
        Assert.StartsWith("screen: ingame", screen);
        Assert.Contains("Inning: Inning 2", screen);
        // Continuing moves on to the next inning and keeps the running total.
        Assert.Equal(total, host.game.players[0].totalScore);
        Assert.False(host.game.isGameOver);
        Puck next = null;
        // Up to 100 half-second waits, until one of player 1's pucks is ready. The puck is found
        // before the throw is run, so when the loop ends, next holds the puck that was just
        // thrown.
        for (int i = 0; i < 100 && next == null; i++)
        {
            next = host.game.pucksPlayer1.Select(PuckOf).FirstOrDefault(p => p.gameObject.activeSelf && p.puckState == Puck.PuckState.Resting);
            host.Run(next == null ? "wait 0.5" : "drag 0 -9 0 -8.1 0.15");
        }
        Assert.Equal(Puck.PuckState.Sliding, next.puckState);
        Assert.True(next.GetComponent<Rigidbody>().velocity.z > 4f);

        // Going home clears the pucks from the screen, resets the total score and marks the game
        // as over.
        screen = host.Run("home");
        Assert.StartsWith("screen: title", screen);
        Assert.Contains("camera: (0.00, 1.50, -10.50)", screen);
        Assert.DoesNotContain("puck ", screen);
        Assert.True(host.game.isGameOver);
        Assert.Equal(0, host.game.players[0].totalScore);
    }

    [Fact]
    public void ViewShowsTheSideThenTheTopThenTheGame()
    {
        Host host = Started();
        // Each view command moves to the next camera: first the side view, with pucks and arrows
        // hidden, then the top view, then back to the game.
        string screen = host.Run("view");
        Assert.Contains("camera: (5.00, 3.00, 0.00)", screen);
        Assert.DoesNotContain("puck ", screen);
        Assert.False(host.game.leftArrow.activeSelf);
        Assert.Contains("camera: (0.00, 14.00, 0.00)", host.Run("view"));
        screen = host.Run("view");
        Assert.Contains("puck PuckPlayer1_1", screen);
        Assert.True(host.game.rightArrow.activeSelf);
    }

    [Fact]
    public void TheCameraFollowsASlidingPuck()
    {
        Host host = Started();
        host.Run("drag 0 -9 0 -8.1 0.15");
        host.Run("wait 1.5");
        Vector3 puck = host.game.pucksPlayer1[0].transform.position;
        Assert.Equal(Puck.PuckState.Sliding, PuckOf(host.game.pucksPlayer1[0]).puckState);
        // While the puck slides, the camera stays within 0.1 of the puck's position plus the
        // follow offset.
        Assert.InRange(Vector3.Distance(puck + host.game.cameraFollowOffset, Camera.main.transform.position), 0f, 0.1f);
    }

    [Fact]
    public void EscapeQuits()
    {
        Host host = Started();
        Assert.Equal("(quit)", host.Run("escape"));
        // Quitting also raises the logger's cancel flag.
        Assert.True(Logger.logger.cancelAsync);
    }

    [Fact]
    public void DebugFiresTheTypedShotAndIgnoresWhatIsNoNumber()
    {
        Host host = Started();
        // A speed that is not a number is ignored, and the puck stays Resting.
        host.Run("debug fast 10");
        Assert.Equal(Puck.PuckState.Resting, PuckOf(host.game.pucksPlayer1[0]).puckState);
        host.Run("debug 5 10");
        Rigidbody body = host.game.pucksPlayer1[0].GetComponent<Rigidbody>();
        Assert.Equal(Puck.PuckState.Sliding, PuckOf(body.gameObject).puckState);
        Assert.Equal(5f, body.velocity.magnitude, 1);
        // The angle is in degrees measured from the table's length: for 10 degrees, x speed
        // divided by z speed equals tan 10°, about 0.176.
        Assert.Equal(Math.Tan(10 * Math.PI / 180), body.velocity.x / body.velocity.z, 2);
        host.Run("wait 1");
        // The puck's path from its start at z -9 keeps that same slope.
        Assert.Equal(Math.Tan(10 * Math.PI / 180), body.transform.position.x / (body.transform.position.z + 9f), 2);
    }

    [Fact]
    public void StatsShowInOrderAndResetToDefaults()
    {
        Host host = Started();
        SaveData.saveData.WINS = 2;
        SaveData.saveData.Save();
        string screen = host.Run("stats");
        string[] names = Enum.GetNames(typeof(PrefType));
        // Reads the stat names off the screen. It skips the first line and stops at the camera
        // line, removes the "Stats: " label from the first row, and keeps the text before each
        // colon. The names must match PrefType in the order they are declared.
        Assert.Equal(names, screen.Split('\n').Skip(1).TakeWhile(l => !l.StartsWith("camera")).Select(l => l.Replace("Stats: ", string.Empty).Trim().Split(':')[0]).ToArray());
        Assert.Contains("WINS: 2", screen);
        screen = host.Run("reset");
        Assert.Contains("WINS: 0", screen);
        Assert.Contains("PLAYER_NAME: Player", screen);
        // Resetting deletes the stats file, so a second reset fails with the file-not-found
        // message.
        Assert.False(File.Exists(StatsFile));
        Assert.Contains("Stats: Error #1: Stats file could not be found.", host.Run("reset"));
    }
}
