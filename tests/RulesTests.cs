/*
 * Tests the Score ordering and the SaveData round trips on their own, with no host. NewSaveData
 * gives each test a fresh config folder, a new scene and a SaveData component, and runs one frame
 * before the component is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in's state is static, as the engine's is: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules that need no table: the tally's ordering and the stats file.
/// </summary>
public class RulesTests
{
    private static SaveData NewSaveData()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        SceneManager.NewScene();
        SaveData data = new GameObject("SaveData").AddComponent<SaveData>();
        Engine.Frame();
        return data;
    }

    [Fact]
    public void ScoresSortFurthestDownTheTableFirstThenByScore()
    {
        List<Score> scores = new List<Score>
        {
            new Score { score = 1, position = 3f },
            new Score { score = 3, position = 8f },
            new Score { score = 2, position = 6f },
            new Score { score = 1, position = 6f },
        };
        // Example: positions 8, 6, 6, 3 sort from furthest to nearest. The two at 6 are ordered by
        // score, 2 before 1.
        scores.Sort();
        Assert.Equal(new[] { 8f, 6f, 6f, 3f }, scores.ConvertAll(s => s.position));
        Assert.Equal(new[] { 3, 1, 2, 1 }, scores.ConvertAll(s => s.score));
    }

    [Fact]
    public void SavedStatsLoadBack()
    {
        SaveData data = NewSaveData();
        data.PLAYER_NAME = "Ann";
        data.WINS = 3;
        data.AVG_VELOCITY = 5.5f;
        Assert.True(data.Save());
        // The defaults are restored first, so the values checked below can only come from the
        // file.
        data.RestoreDefaults();
        Assert.True(data.Load());
        Assert.Equal("Ann", data.PLAYER_NAME);
        Assert.Equal(3, data.WINS);
        Assert.Equal(5.5f, data.AVG_VELOCITY);
    }

    [Fact]
    public void LoadWithNoFileWritesDefaultsAndKeepsMemory()
    {
        SaveData data = NewSaveData();
        data.WINS = 7;
        // With no file present, Load writes the default values to disk but keeps WINS at 7 in
        // memory.
        Assert.True(data.Load());
        Assert.Equal(7, data.WINS);
        Assert.Contains("\"WINS\":0", File.ReadAllText(Application.persistentDataPath + "/stats.data"));
    }

    [Fact]
    public void DeleteWithNoFileFailsWithTheMessage()
    {
        SaveData data = NewSaveData();
        data.WINS = 7;
        Assert.False(data.Delete());
        Assert.Equal("Error #1: Stats file could not be found.", data.mstr_error_msg);
        // A failed delete leaves the in-memory values as they were.
        Assert.Equal(7, data.WINS);
    }
}
