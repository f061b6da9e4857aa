using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's screens: one canvas per whichCanvas value, shown one at a time, with their texts,
/// fields and button handlers.
/// </summary>
public class GUIScript : MonoBehaviour
{
    public int gint_numInnings;
    /// <summary>
    /// True when player 2 is the CPU.
    /// </summary>
    public bool gbln_Playing_CPU = true;
    public DateTime gdt_timeStamp;

    /// <summary>
    /// Indexed by whichCanvas; a screen the scene doesn't have stays null.
    /// </summary>
    public GameObject[] mobj_canvases = new GameObject[Enum.GetValues(typeof(whichCanvas)).Length];
    public Text mobj_titleText;
    public Text mobj_inningText;
    /// <summary>
    /// One running total per player, in player order.
    /// </summary>
    public Text[] mobj_scoreTexts;
    public Text mobj_turnText;
    public Text mobj_messageText;
    public Text mobj_winnerText;
    public Text mobj_statsText;
    public GameObject mobj_viewButton;
    public InputField mobj_usernameField;
    public InputField mobj_inningsField;

    /// <summary>
    /// Shows that canvas alone.
    /// </summary>
    public void EnableUI(whichCanvas canvas)
    {
        for (int i = 0; i < mobj_canvases.Length; i++)
        {
            if (mobj_canvases[i] != null)
            {
                mobj_canvases[i].SetActive(i == (int)canvas);
            }
        }
    }

    public void ChangeTitle(string title)
    {
        mobj_titleText.text = title;
    }

    public void UpdateInning(int inning)
    {
        mobj_inningText.text = "Inning " + inning;
    }

    public void ResetScore()
    {
        foreach (Text score in mobj_scoreTexts)
        {
            score.text = "0";
        }
    }

    public void UpdateScore(Player player)
    {
        mobj_scoreTexts[player.playerNumber - 1].text = player.totalScore.ToString();
    }

    /// <summary>
    /// Marks whose turn it is, by index into GameManager's players.
    /// </summary>
    public void TogglePlayer(int index)
    {
        mobj_turnText.text = (gbln_Playing_CPU && index == 1 ? "CPU" : "Player " + (index + 1));
    }

    public void EnableViewButton(bool enable)
    {
        mobj_viewButton.SetActive(enable);
    }

    public IEnumerator DisplayMessage(string message, float seconds)
    {
        mobj_messageText.text = message;
        yield return new WaitForSeconds(seconds);
        mobj_messageText.text = string.Empty;
    }

    /// <summary>
    /// Shows the match result; a null result, from a tally that failed, shows nothing.
    /// </summary>
    public void WinnerScreen(string result)
    {
        if (result == null)
        {
            return;
        }
        mobj_winnerText.text = result;
        EnableUI(whichCanvas.winner);
    }

    /// <summary>
    /// The text typed into the debug canvas's field of that name.
    /// </summary>
    public string GetDebugInfo(string name)
    {
        foreach (InputField field in mobj_canvases[(int)whichCanvas.debug].GetComponentsInChildren<InputField>(true))
        {
            if (field.name == name)
            {
                return field.text;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// The username canvas's submit button: keeps the typed name and shows the title. An empty
    /// name keeps the username canvas.
    /// </summary>
    public void SubmitUsername()
    {
        string username = mobj_usernameField.text.Trim();
        if (username.Length == 0)
        {
            return;
        }
        SaveData.saveData.PLAYER_NAME = username;
        AndroidUser.username = username;
        SaveData.saveData.Save();
        EnableUI(whichCanvas.title);
    }

    /// <summary>
    /// The settings canvas's save button: keeps the number of innings for GameManager and shows
    /// the title. Text that is no whole number saves nothing.
    /// </summary>
    public void SaveSettings()
    {
        int innings;
        if (!int.TryParse(mobj_inningsField.text, out innings))
        {
            return;
        }
        PlayerPrefs.SetInt("NUM_INN_INPUT", innings);
        PlayerPrefs.Save();
        EnableUI(whichCanvas.title);
    }

    /// <summary>
    /// The stats button: every saved stat in PrefType's order.
    /// </summary>
    public void ShowStats()
    {
        string stats = string.Empty;
        foreach (PrefType stat in Enum.GetValues(typeof(PrefType)))
        {
            stats += stat + ": " + typeof(SaveData).GetField(stat.ToString()).GetValue(SaveData.saveData) + "\n";
        }
        mobj_statsText.text = stats.TrimEnd();
        EnableUI(whichCanvas.stats);
    }

    /// <summary>
    /// The stats canvas's reset button: back to defaults, or the reason it could not.
    /// </summary>
    public void ResetStats()
    {
        if (SaveData.saveData.Delete())
        {
            ShowStats();
        }
        else
        {
            mobj_statsText.text = SaveData.saveData.mstr_error_msg;
        }
    }

    public void Quit()
    {
        Application.Quit();
    }
}
