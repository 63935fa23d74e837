/*
 * Empty marker property attribute; it carries no data or logic of its own.
 */
using UnityEngine;

public class PrefabOnlyAttribute : PropertyAttribute
{
}
