/*
 * Holds a named list of callbacks that take a name and a parameter array. It invokes them in the
 * order they were added, passing either its own name or a name the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace SydaVio.Core
{
    public class EventContainer
    {
        //! The name of the object
        public String name;

        private List<Action<string, object[]>> funcs;

        public EventContainer(String name)
        {
            this.name = name;
            this.funcs = new List<Action<string, object[]>>();
        }

        public void Execute(Object[] param)
        {
            // Looping over a copy lets a callback call Add or Del on this container while it runs;
            // such changes apply from the next call.
            Action<string, object[]>[] snapshot = funcs.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                snapshot[i](this.name, param);
            }
        }

        public void Add(Action<string, object[]> func)
        {
            this.funcs.Add(func);
        }

        public void Del(Action<string, object[]> func)
        {
            // Removes only the first matching delegate, so if the same delegate was added twice,
            // one copy stays.
            this.funcs.Remove(func);
        }

        public void ExecuteOverrideName(String overridedName, Object[] param)
        {
            Action<string, object[]>[] snapshot = funcs.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                snapshot[i](overridedName, param);
            }
        }
    }
}
