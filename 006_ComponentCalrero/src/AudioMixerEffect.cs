/*
 * Base ScriptableObject for mixer effects that keep a dirty flag and a sample rate for their
 * subclasses. MakeDirty forces the next Process call to redo setup.
 */
using System;
using UnityEngine;

namespace Component_Calrero
{
    public abstract class AudioMixerEffect : ScriptableObject, IAudioMixerEffect
    {
        /// <summary>
        /// Not serialized, so every loaded or new instance starts dirty at 44100 Hz. A new rate set
        /// here takes effect only at the next dirty setup.
        /// </summary>
        [NonSerialized]
        protected bool dirty = true;
        [NonSerialized]
        protected int samplerate = 44100;

        public bool bypass;

        public bool Bypass
        {
            get { return bypass; }
        }

        public abstract IAudioMixerEffect Clone();
        public abstract void Process(float[] input, float[] output);

        public void MakeDirty()
        {
            dirty = true;
        }

        public virtual void Reset() { }

        public void SetSamplerate(int value)
        {
            samplerate = value;
        }
    }
}
