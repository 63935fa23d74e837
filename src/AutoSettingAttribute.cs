using System;

/// <summary>Marks a setting that SettingsControl applies as soon as it changes (see SettingsControl.AutoApplyValue).</summary>
[AttributeUsage(AttributeTargets.Field)]
public class AutoSettingAttribute : Attribute
{
}
