/*
 * Keeps player options in PlayerPrefs and wraps Unity's quality settings. Each bool option is
 * stored as an int, 1 for true and 0 for false, and falls back to its own default when the key is
 * absent; difficulty is stored as its int value. Assigning difficulty raises onDifficultyChanged.
 * ApplyQuality notifies registered IQualityChangeListener objects only when the level actually
 * changes. SaveCurrent writes pending PlayerPrefs changes to disk.
 */
using UnityEngine;
using UnityEngine.Events;

public static class GameSettings
{
    public class DifficultyEvent : UnityEvent<Difficulty> {}

    /// <summary>
    /// The numbers are passed straight to QualitySettings as level indices by the casts below, and
    /// the comparison helpers order levels by them, with VeryLow lowest.
    /// </summary>
    public enum QualityLevel
    {
        VeryLow = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        VeryHigh = 4,
    }

    public const string USENATOICONS = "UseNatoIcons";
    public const string TURNINTELMAP = "TurnIntelMap";
    public const string AUTOCONTINUE = "AutoContinue";
    public const string DIFFICULTY   = "Difficulty";
    public const string NAMEUNITONBUILD = "NameUnitOnBuild";

    private static DifficultyEvent _onDifficultyChanged = new DifficultyEvent();
    
    public static bool autoContinueMissions
    {
        get
        {
            // Off unless the key has been set, and any nonzero stored value reads as true.
            return PlayerPrefs.GetInt(AUTOCONTINUE, 0) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(AUTOCONTINUE, value ? 1 : 0);
        }
    }

    public static bool useNatoIcons
    {
        get
        {
            // Defaults to on when unset, as do showIntelMapAtTurnStart and nameUnitOnBuild.
            return PlayerPrefs.GetInt(USENATOICONS, 1) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(USENATOICONS, value ? 1 : 0);
        }
    }

    public static bool showIntelMapAtTurnStart
    {
        get
        {
            return PlayerPrefs.GetInt(TURNINTELMAP, 1) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(TURNINTELMAP, value ? 1 : 0);
        }
    }

    public static bool nameUnitOnBuild
    {
        get
        {
            return PlayerPrefs.GetInt(NAMEUNITONBUILD, 1) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(NAMEUNITONBUILD, value ? 1 : 0);
        }
    }

    public static Difficulty difficulty
    {
        get
        {
            // An unset key reads as the Difficulty whose value is 1.
            return (Difficulty)PlayerPrefs.GetInt(DIFFICULTY, 1);
        }
        set
        {
            PlayerPrefs.SetInt(DIFFICULTY, (int)value);
            // Listeners fire on every assignment, even when the new value equals the stored one.
            _onDifficultyChanged.Invoke(value);
        }
    } 

    public static QualityLevel currentQualityLevel
    {
        get
        {
            return (QualityLevel)QualitySettings.GetQualityLevel();
        }
    }

    private delegate void OnQualityChangeCallback(QualityLevel qualityLevel);
    private static event OnQualityChangeCallback _qualityChangeListeners;

    public static DifficultyEvent onDifficultyChanged
    {
        get
        {
            return _onDifficultyChanged;    
        }
    }

    public static Sprite CheckNatoSprites(Sprite regularSprite, Sprite natoSprite)
    {
        // natoSprite is passed both as the null check and as the NATO choice, so a missing NATO
        // sprite falls back to regularSprite even when NATO icons are on.
        return CheckNato<Sprite>(natoSprite, regularSprite, natoSprite);
    }

    public static T CheckNato<T>(Sprite natoSprite, T regular, T nato)
    {
        // Example: useNatoIcons true with a non-null natoSprite gives nato, while either a false
        // setting or a null sprite gives regular.
        return useNatoIcons && natoSprite != null ? nato : regular;
    }

    public static void SaveCurrent()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// With the keys deleted, each getter returns its default on the next read, and SaveCurrent is
    /// needed to persist the removal.
    /// </summary>
    public static void ResetToDefault()
    {
        PlayerPrefs.DeleteKey(USENATOICONS);
        PlayerPrefs.DeleteKey(TURNINTELMAP);
        PlayerPrefs.DeleteKey(AUTOCONTINUE);
        PlayerPrefs.DeleteKey(DIFFICULTY);
    }

    public static void ApplyQuality(QualityLevel qualityLevel)
    {
        // Example: if the current level is 2 and Medium is requested, nothing is set and no
        // listener is called.
        if ((int)qualityLevel != QualitySettings.GetQualityLevel())
        {
            // Passing true tells Unity to apply expensive changes, such as anti-aliasing,
            // immediately.
            QualitySettings.SetQualityLevel((int)qualityLevel, true);

            if (_qualityChangeListeners != null)
            {
                _qualityChangeListeners(qualityLevel);
            }
        }
    }

    public static void ApplyQuality(int qualityLevel)
    {
        if (qualityLevel != QualitySettings.GetQualityLevel())
        {
            QualitySettings.SetQualityLevel(qualityLevel, true);

            if (_qualityChangeListeners != null)
            {
                _qualityChangeListeners((QualityLevel)qualityLevel);
            }
        }
    }

    public static void RegisterQualityChangeListener(IQualityChangeListener qualityListener)
    {
        // Subscribes the listener's method, and DeregisterQualityChangeListener can remove it
        // because delegates with the same target and method compare equal.
        _qualityChangeListeners += qualityListener.OnQualityLevelChanged;
    }

    public static void DeregisterQualityChangeListener(IQualityChangeListener qualityListener)
    {
        _qualityChangeListeners -= qualityListener.OnQualityLevelChanged;
    }

    public static bool IsLessThanOrEqualTo(this QualityLevel thisLevel, GameSettings.QualityLevel otherLevel)
    {
        return (int)thisLevel <= (int)otherLevel;
    }

    public static bool IsGreaterThanOrEqualTo(this QualityLevel thisLevel, GameSettings.QualityLevel otherLevel)
    {
        return (int)thisLevel >= (int)otherLevel;
    }

    public static bool IsLessThan(this QualityLevel thisLevel, GameSettings.QualityLevel otherLevel)
    {
        // Example: Medium.IsLessThan(High) compares 2 < 3 and returns true.
        return (int)thisLevel < (int)otherLevel;
    } 

    public static bool IsGreaterThan(this QualityLevel thisLevel, GameSettings.QualityLevel otherLevel)
    {
        return (int)thisLevel > (int)otherLevel;
    } 
}
