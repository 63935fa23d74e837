/*
 * Command that is always valid and only waits one frame.
 */
using System.Collections;

    public class WaitCommand : Command
    {
        public override IEnumerator ExecutionRoutine()
        {
        yield return null;
        }

    public override bool IsValid()
    {
        return true;
    }
}
