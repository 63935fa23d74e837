using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Title screen.
/// </summary>
public class MainMenu : Dialog
{

}
