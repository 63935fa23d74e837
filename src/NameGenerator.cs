using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Rules engine for applying preset names from a name pool. Name pool is cycled such that all names in the pool
/// are assigned before allowing repeats.
/// The controller contains a couple of rules that apply to concrete classes such as Company and Fireteam. Rules are stored
/// sequentially in the inspector. And are checked in the order they appear.
///
/// There are two types of rules. Generic rules can be applied to any named object given to the controller. Masked rules can
/// only accept names if they appear in the filter masked defined in the inspector, and otherwise return false. Concrete types
/// are expected to appear in the filter, as they implement INamable.
/// In this way, different name allocations can be made for different concrete classes.
/// </summary>
public class NameGenerator : SingletonBehaviour<NameGenerator> 
{
    public class Formatter
    {
        private int _useCount;

        public Formatter(int useCount) { _useCount = useCount; }

        public int UseCount { get { return _useCount; } }

        public string Format(string input)
        {
            var result = Regex.Replace(input, @"([@#])", MatchEvaluator, RegexOptions.IgnoreCase);
            if(string.Compare(result, input) != 0)
            {
                _useCount++;
            }

            return result;
        }

        private string MatchEvaluator(Match match)
        {
            var group = match.Groups[0];
            if(group.Success)
            {
                if (group.Value == "@")
                {
                    return _phoneticAlphabet[_useCount % _phoneticAlphabet.Length];
                }
                return (_useCount + 1).ToString();
            }
            return "{err}";
        }
    }

    [Serializable]
    public class FormatterRule : Formatter
    {
        [Tooltip("The name of the object.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")]
        [SerializeField]
        protected string _formatString;
        
        public FormatterRule(string formatString) : base(0)
        {
            _formatString = formatString;
        }

        public virtual bool TryApplyName(INamable namable)
        {
            if (namable != null)
            {
                namable.SetTitle(Format(_formatString));
                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class MaskedFormatterRule : FormatterRule
    {
        [SerializeField, BitField(typeof(UnitType))]
        private int _unitMask;
        [SerializeField, BitField(typeof(StructureType))]
        private int _structureMask;

        public MaskedFormatterRule(string formatString) : base(formatString)
        {
        }

        public override bool TryApplyName(INamable namable)
        {
            return TryApply(namable as Unit) || TryApply(namable as Structure);
        }

        private bool TryApply(Unit unit)
        {
            if (unit != null && BitField.Contains(_unitMask, unit.UnitType))
            {
                unit.SetTitle(Format(_formatString));
                return true;
            }
            return false;
        }

        private bool TryApply(Structure structure)
        {
            if (structure != null && BitField.Contains(_structureMask, structure.StructureType))
            {
                structure.SetTitle(Format(_formatString));
                return true;
            }
            return false;
        }
    }

    [SerializeField]
    private MaskedFormatterRule[] _rules;

    [SerializeField]
    private FormatterRule _defaultRule = new FormatterRule("@ Company");

    private static string[] _phoneticAlphabet = { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India", "Juliet", "Kilo", "Lima", "Mike", "November", "Oscar", "Papa", "Quebec", "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-Ray", "Yankee", "Zulu" };

    private Dictionary<string, Formatter> _formatterRegistry = new Dictionary<string, Formatter>();

    // Static method instead of property to allow us to pass a proper instance from windows, which might be during OnEnable or other
    // phases of the Unity event pipeline
    public static void ResolveName(INamable namable, string format)
    {
        if (HasInstance)
        {
            _instance.ApplyFormat(namable, format);
        }
        else
        {
            Debug.LogWarningFormat("Unable to assign new name for {0}. SquadNameGenerator is unavailable.", namable.Title);
        }
    }

    public void ApplyFormat(INamable namable, string format)
    {
        if (string.IsNullOrEmpty(format))
        {
            for (int i = 0; i < _rules.Length; i++)
            {
                if (_rules[i].TryApplyName(namable))
                {
                    return;
                }
            }

            _defaultRule.TryApplyName(namable);
            return;
        }

        Formatter formatter;
        if (_formatterRegistry.TryGetValue(format, out formatter))
        {
            namable.SetTitle(formatter.Format(format));
        }
        else
        {
            formatter = new Formatter(0);
            namable.SetTitle(formatter.Format(format));

            if (formatter.UseCount > 0)
            {
                _formatterRegistry.Add(format, formatter);
            }
        }
    }
}
