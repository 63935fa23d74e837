/*
 * Hands out village names from a newline-separated text field in a shuffled order fixed by the
 * seed, one per GetName call, with no repeats. InitializeList must run before GetName; once the
 * list exists, later calls do nothing, so later seeds are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProceduralVillageNames : MonoBehaviour
{
    [SerializeField, TextArea(5, 50)]
    private string _villageNames;

    private List<string> _nameList;
    private Stack<string> _nameMagazine;

    public void InitializeList(int seed)
    {
        if (_nameList == null)
        {
            // Saves the global Random state and restores it afterwards, so seeding here does not
            // change the random sequence seen by other code.
            Random.State state = Random.state;
            Random.InitState(seed);
            _nameList = new List<string>(_villageNames.Split(new [] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries ));
            // Sorting before the shuffle makes the result depend on the set of names and the seed,
            // not on their order in the text.
            _nameList.Sort((a, b) => { return a.CompareTo(b); });
            _nameList.Shuffle();
            for (int i = 0; i < _nameList.Count; i++)
            {
                _nameList[i] = _nameList[i].Trim();
            }
            _nameMagazine = new Stack<string>(_nameList);
            Random.state = state;
        }
    }

    public string GetName()
    {
        // Throws InvalidOperationException once every name has been popped.
        return _nameMagazine.Pop();
    }
}
