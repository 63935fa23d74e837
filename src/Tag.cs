/*
 * String constants for tag names, so tag comparisons use one field instead of repeated literals.
 * The first seven are Unity's built-in tags; MountainGround is specific to this project.
 */
using UnityEngine;

public static class Tag
{
	public static readonly string Untagged = "Untagged";

	public static readonly string Respawn = "Respawn";

	public static readonly string Finish = "Finish";

	public static readonly string EditorOnly = "EditorOnly";

	public static readonly string MainCamera = "MainCamera";

	public static readonly string Player = "Player";

	public static readonly string GameController = "GameController";

	public static readonly string MountainGround = "MountainGround";
}
