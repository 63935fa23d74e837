/*
 * Debug toggles set in the inspector and read through static properties. Each property returns
 * false unless Runtime.IsDebug is true and an instance exists, so callers can query them in any
 * build without null checks. ShouldShow allows display only after the initializer has started and
 * while no UI panel is open.
 */
using UnityEngine;

public class DebugOptions : DebugOptionsBase<DebugOptions>
{
    /// <summary>
    /// Space only adds a visual gap in the inspector above these toggles.
    /// </summary>
    [Space]
    [SerializeField]
    bool _logCommands;

    [SerializeField]
    bool _logEnemyMissions;

    [SerializeField]
    bool _disablePoliticalEvents;

    [SerializeField]
    bool _disableEnemyMissions;

    [SerializeField]
    bool _disableAnimations;

    [SerializeField]
    bool _revealEnemies;

    [SerializeField]
    bool _godMode;

    [SerializeField]
    bool _wimpMode;

    [SerializeField]
    bool _infiniteSupply;

    [SerializeField]
    bool _freeMovement;

    [SerializeField]
    bool _showVillageHM;

    #region DebugOptionsBase specialization

    public static bool LogCommands
    {
        get
        {
            // The order of the && terms matters: _instance is checked for null before its field is
            // read. Every property below follows the same pattern.
            return Runtime.IsDebug && _instance != null && _instance._logCommands;
        }
    }

    public static bool LogEnemyMissions
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._logEnemyMissions;
        }
    }

    public static bool DisablePoliticalEvents
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._disablePoliticalEvents;
        }
    }

    public static bool DisableEnemyMissions
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._disableEnemyMissions;
        }
    }

    public static bool DisableAnimations
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._disableAnimations;
        }
    }

    public static bool RevealEnemies
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._revealEnemies;
        }
    }

    public static bool GodMode
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._godMode;
        }
    }

    public static bool WimpMode
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._wimpMode;
        }
    }

    public static bool InfiniteSupplyMode
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._infiniteSupply;
        }
    }

    public static bool FreeMovement
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._freeMovement;
        }
    }

    public static bool ShowVillageHM
    {
        get
        {
            return Runtime.IsDebug && _instance != null && _instance._showVillageHM;
        }
    }

    protected override bool ShouldShow()
    {
        // UIManager.Instance is read only after IsStarted is true, because && stops at the first
        // false term.
        return Initializer.IsStarted && !UIManager.Instance.IsAnyPanelOpen();
    }

    #endregion
}
