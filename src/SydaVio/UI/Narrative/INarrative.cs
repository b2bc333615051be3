/*
 * Contract for a narrative with an integer priority, whose Show returns a coroutine-style
 * enumerator.
 */
using System.Collections.Generic;
using System.Collections;

namespace SydaVio.UI.Narrative
{
    public interface INarrative
    {
        int GetPriority();

        IEnumerator Show();
    }
}
