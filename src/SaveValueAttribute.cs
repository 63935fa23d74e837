/*
 * Empty marker attribute with no data or behavior of its own.
 */
using System;

public class SaveValueAttribute : Attribute
{
}
