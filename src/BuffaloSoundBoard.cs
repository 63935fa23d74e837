using UnityEngine;

public class BuffaloSoundBoard : GroundUnitSoundBoard {    
}
