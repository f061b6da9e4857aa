/*
 * Keeps one player's statistics in a Unity object that persists across scenes, and stores them as
 * JSON in a stats file under Application.persistentDataPath. Awake keeps the first instance,
 * reachable through the static saveData, and destroys any later one. Save copies the public fields
 * into the private PlayerData and writes it as JSON. Load reads the file back into the fields, or
 * writes a default file when none exists. Delete resets the fields and removes the file. All three
 * report failure by returning false and leaving a reason in mstr_error_msg, which a later success
 * does not clear.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Newtonsoft.Json;

public class SaveData : MonoBehaviour
{
    /// <summary>
    /// Live statistics that other code reads and changes; these initial values match both
    /// RestoreDefaults methods and PlayerData's initializers.
    /// </summary>
    public int NUM_INNINGS = 0;
    public string PLAYER_NAME = "Player";
    public int PLAYER_NUM = 0;
    public int TOTAL_POINTS = 0;
    public int TOTAL_SHOTS = 0;
    public string TOTAL_TIME = "00:00:00";
    public int TOTAL_1_POINTERS_START = 0;
    public int TOTAL_2_POINTERS_START = 0;
    public int TOTAL_3_POINTERS_START = 0;
    public int TOTAL_4_POINTERS_START = 0;
    public int TOTAL_1_POINTERS_END = 0;
    public int TOTAL_2_POINTERS_END = 0;
    public int TOTAL_3_POINTERS_END = 0;
    public int TOTAL_4_POINTERS_END = 0;
    public int TOTAL_FOULS = 0;
    public int COLLISIONS = 0;
    public int GUTTER = 0;
    public float AVG_VELOCITY = 0;
    public int WINS = 0;
    public int LOSS = 0;
    public int TIE = 0;
    public float WIN_PERCENT = 0;

    /// <summary>
    /// Message from the most recent failed Save, Load or Delete; it keeps its value after later
    /// successful calls.
    /// </summary>
    public string mstr_error_msg = string.Empty;

    /// <summary>
    /// The one kept instance, assigned by the first Awake to run.
    /// </summary>
    public static SaveData saveData;

    /// <summary>
    /// The leading slash lets this be appended directly to Application.persistentDataPath with no
    /// separator in between.
    /// </summary>
    const string STATS_FILE = "/stats.data";

    /// <summary>
    /// Defines the file's JSON shape, with field names as keys. A key missing from a file leaves
    /// that field at its initializer value here, so renaming a field makes older files load it as a
    /// default.
    /// </summary>
    [System.Serializable]
    private class PlayerData
    {
        public int NUM_INNINGS = 0;
        public string PLAYER_NAME = "Player";
        public int PLAYER_NUM = 0;
        public int TOTAL_POINTS = 0;
        public int TOTAL_SHOTS = 0;
        public string TOTAL_TIME = "00:00:00";
        public int TOTAL_1_POINTERS_START = 0;
        public int TOTAL_2_POINTERS_START = 0;
        public int TOTAL_3_POINTERS_START = 0;
        public int TOTAL_4_POINTERS_START = 0;
        public int TOTAL_1_POINTERS_END = 0;
        public int TOTAL_2_POINTERS_END = 0;
        public int TOTAL_3_POINTERS_END = 0;
        public int TOTAL_4_POINTERS_END = 0;
        public int TOTAL_FOULS = 0;
        public int COLLISIONS = 0;
        public int GUTTER = 0;
        public float AVG_VELOCITY = 0;
        public int WINS = 0;
        public int LOSS = 0;
        public int TIE = 0;
        public float WIN_PERCENT = 0;

        /// <summary>
        /// Sets the same values as the field initializers; Load uses it to build the default file.
        /// </summary>
        public void RestoreDefaults()
        {
            this.NUM_INNINGS = 0;
            this.PLAYER_NAME = "Player";
            this.PLAYER_NUM = 0;
            this.TOTAL_POINTS = 0;
            this.TOTAL_SHOTS = 0;
            this.TOTAL_TIME = "00:00:00";
            this.TOTAL_1_POINTERS_START = 0;
            this.TOTAL_2_POINTERS_START = 0;
            this.TOTAL_3_POINTERS_START = 0;
            this.TOTAL_4_POINTERS_START = 0;
            this.TOTAL_1_POINTERS_END = 0;
            this.TOTAL_2_POINTERS_END = 0;
            this.TOTAL_3_POINTERS_END = 0;
            this.TOTAL_4_POINTERS_END = 0;
            this.TOTAL_FOULS = 0;
            this.COLLISIONS = 0;
            this.GUTTER = 0;
            this.AVG_VELOCITY = 0;
            this.WINS = 0;
            this.LOSS = 0;
            this.TIE = 0;
            this.WIN_PERCENT = 0;
        }
    }

    /// <summary>
    /// The first instance survives scene changes and becomes saveData; any instance that wakes
    /// afterwards destroys its own GameObject, so only one persists.
    /// </summary>
    void Awake()
    {
        if (saveData == null)
        {
            DontDestroyOnLoad(gameObject);
            saveData = this;
        }
        else if (saveData != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// File.Create replaces any existing stats file. On an exception this returns false and leaves
    /// the reason in mstr_error_msg; the file is closed either way.
    /// </summary>
    public bool Save()
    {
        try
        {
            using FileStream file = File.Create(Application.persistentDataPath + STATS_FILE);

            // A snapshot taken at call time; changes to the fields after Save returns reach the
            // file only on the next Save.
            PlayerData data = new PlayerData();

            data.NUM_INNINGS = NUM_INNINGS;
            data.PLAYER_NAME = PLAYER_NAME;
            data.PLAYER_NUM = PLAYER_NUM;
            data.TOTAL_POINTS = TOTAL_POINTS;
            data.TOTAL_SHOTS = TOTAL_SHOTS;
            data.TOTAL_TIME = TOTAL_TIME;
            data.TOTAL_1_POINTERS_START = TOTAL_1_POINTERS_START;
            data.TOTAL_2_POINTERS_START = TOTAL_2_POINTERS_START;
            data.TOTAL_3_POINTERS_START = TOTAL_3_POINTERS_START;
            data.TOTAL_4_POINTERS_START = TOTAL_4_POINTERS_START;
            data.TOTAL_1_POINTERS_END = TOTAL_1_POINTERS_END;
            data.TOTAL_2_POINTERS_END = TOTAL_2_POINTERS_END;
            data.TOTAL_3_POINTERS_END = TOTAL_3_POINTERS_END;
            data.TOTAL_4_POINTERS_END = TOTAL_4_POINTERS_END;
            data.TOTAL_FOULS = TOTAL_FOULS;
            data.COLLISIONS = COLLISIONS;
            data.GUTTER = GUTTER;
            data.AVG_VELOCITY = AVG_VELOCITY;
            data.WINS = WINS;
            data.LOSS = LOSS;
            data.TIE = TIE;
            data.WIN_PERCENT = WIN_PERCENT;


            // The flush is required because the writer itself is never closed; closing only the
            // stream would drop text still held in the writer's buffer.
            StreamWriter writer = new StreamWriter(file);
            writer.Write(JsonConvert.SerializeObject(data));
            writer.Flush();
            file.Close();
        }

        catch (Exception e)
        {
            // Load and Delete use the same prefix, so only the exception text tells the three
            // failures apart.
            mstr_error_msg = "Exception #1: " + e.Message;
            return false;
        }

        return true;
    }

    public bool Load()
    {
        try
        {
            // If the file is present it is read into the fields; if not, a default file is created
            // and the fields are left alone.
            if (File.Exists(Application.persistentDataPath + STATS_FILE))
            {
                using FileStream file = File.Open(Application.persistentDataPath + STATS_FILE, FileMode.Open);


                // An empty file or the JSON literal null yields a null data, so the first field
                // copy below throws and Load returns false with the fields unchanged.
                PlayerData data = JsonConvert.DeserializeObject<PlayerData>(new StreamReader(file).ReadToEnd());
                file.Close();

                // The fields are copied one by one, so an exception partway through cannot happen
                // here; by this point data is non-null and every field is set.
                NUM_INNINGS = data.NUM_INNINGS;
                PLAYER_NAME = data.PLAYER_NAME;
                PLAYER_NUM = data.PLAYER_NUM;
                TOTAL_POINTS = data.TOTAL_POINTS;
                TOTAL_SHOTS = data.TOTAL_SHOTS;
                TOTAL_TIME = data.TOTAL_TIME;
                TOTAL_1_POINTERS_START = data.TOTAL_1_POINTERS_START;
                TOTAL_2_POINTERS_START = data.TOTAL_2_POINTERS_START;
                TOTAL_3_POINTERS_START = data.TOTAL_3_POINTERS_START;
                TOTAL_4_POINTERS_START = data.TOTAL_4_POINTERS_START;
                TOTAL_1_POINTERS_END = data.TOTAL_1_POINTERS_END;
                TOTAL_2_POINTERS_END = data.TOTAL_2_POINTERS_END;
                TOTAL_3_POINTERS_END = data.TOTAL_3_POINTERS_END;
                TOTAL_4_POINTERS_END = data.TOTAL_4_POINTERS_END;
                TOTAL_FOULS = data.TOTAL_FOULS;
                COLLISIONS = data.COLLISIONS;
                GUTTER = data.GUTTER;
                AVG_VELOCITY = data.AVG_VELOCITY;
                WINS = data.WINS;
                LOSS = data.LOSS;
                TIE = data.TIE;
                WIN_PERCENT = data.WIN_PERCENT;

            }

            else
            {
                using FileStream file = File.Open(Application.persistentDataPath + STATS_FILE, FileMode.OpenOrCreate);

                PlayerData data = new PlayerData();

                data.RestoreDefaults();

                StreamWriter writer = new StreamWriter(file);
                writer.Write(JsonConvert.SerializeObject(data));
                writer.Flush();
                file.Close();
            }
        }

        catch (Exception e)
        {
            mstr_error_msg = "Exception #1: " + e.Message;
            return false;
        }

        return true;

    }

    /// <summary>
    /// If the file exists, the fields are reset first and the file is then deleted.
    /// </summary>
    public bool Delete()
    {
        if (File.Exists(Application.persistentDataPath + STATS_FILE))
        {
            try
            {
                // This reset comes before the delete. So if File.Delete throws, Delete returns
                // false with the fields already at their defaults while the file remains on disk.
                RestoreDefaults();

                File.Delete(Application.persistentDataPath + STATS_FILE);
            }
            catch (Exception e)
            {
                mstr_error_msg = "Exception #1: " + e.Message;
                return false;
            }
        }

        else
        {
            // A missing file counts as a failure, and the fields are not reset in this case.
            mstr_error_msg = "Error #1: Stats file could not be found.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets only the live fields; the stats file is unchanged until Save runs.
    /// </summary>
    public void RestoreDefaults()
    {
        NUM_INNINGS = 0;
        PLAYER_NAME = "Player";
        PLAYER_NUM = 0;
        TOTAL_POINTS = 0;
        TOTAL_SHOTS = 0;
        TOTAL_TIME = "00:00:00";
        TOTAL_1_POINTERS_START = 0;
        TOTAL_2_POINTERS_START = 0;
        TOTAL_3_POINTERS_START = 0;
        TOTAL_4_POINTERS_START = 0;
        TOTAL_1_POINTERS_END = 0;
        TOTAL_2_POINTERS_END = 0;
        TOTAL_3_POINTERS_END = 0;
        TOTAL_4_POINTERS_END = 0;
        TOTAL_FOULS = 0;
        COLLISIONS = 0;
        GUTTER = 0;
        AVG_VELOCITY = 0;
        WINS = 0;
        LOSS = 0;
        TIE = 0;
        WIN_PERCENT = 0;
    }
}
