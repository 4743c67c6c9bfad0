/*
 * Carries one activation change and its kind to CConfig's listeners.
 */
using System;

namespace galvadex.Client
{
    /// <summary>An activation that was added, updated or deleted (CConfig.onActivationsChangedEvent).</summary>
    public class ActivationsChangedEventArgs : EventArgs
    {
        public ActivationsChangedEventArgs(EActivationAction eAction, CActivation oActivation)
        {
            action = eAction;
            activation = oActivation;
        }

        /// <summary>
        /// Both values are set once in the constructor and are read-only outside it.
        /// </summary>
        public EActivationAction action { get; private set; }

        public CActivation activation { get; private set; }
    }
}
