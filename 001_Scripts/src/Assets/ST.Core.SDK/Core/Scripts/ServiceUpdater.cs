/*
 * Persistent singleton MonoBehaviour whose Unity Update calls Update on each registered IUpdatable
 * once per frame, in registration order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PriveTec.Core
{
    public class ServiceUpdater : Singleton<ServiceUpdater>
    {
        private List<IUpdatable> updatables = new List<IUpdatable>();

        public void Add(IUpdatable updatable)
        {
            // Duplicates are allowed, so an object added twice updates twice; List.Remove drops
            // only one occurrence.
            updatables.Add(updatable);
        }

        public void Remove(IUpdatable updatable)
        {
            updatables.Remove(updatable);
        }

        private void Update()
        {
            for (int i = 0; i < updatables.Count; i++)
            {
                updatables[i].Update();
            }
        }
    }
}
