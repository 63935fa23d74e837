using System.Collections.Generic;

/// <summary>Adds status icons to its object's intel map icon; higher priority comes first.</summary>
public interface IIntelMapIconModifier
{
    int IntelStatusIconPriority { get; }

    void AppendIntelStatusIcon(List<IntelMapIconDescription> sprites, IntelMap.MapFilter mapFilter);
}
