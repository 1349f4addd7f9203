using UnityEngine;

namespace Component_Calrero
{
    /// <summary>
    /// The Dalnodex Microphone class.
    /// </summary>
    public static class DalnodexMicrophone
    {
        /// <summary>
        /// A fixed window of the latest 2048 samples is used for the level meter, avoiding
        /// allocation per call.
        /// </summary>
        private static readonly float[] Buffer = new float[2048];
        private static AudioClip audioClip;
        private static int frequency;

        /// <summary>
        /// The frequency of the Dalnodex Microphone.
        /// </summary>
        public static int Frequency { get { return frequency; } }

        /// <summary>
        /// Begin recording.
        /// </summary>
        /// <param name="maxDuration">The maximum duration of the recording in seconds.</param>
        /// <returns>True if the recording was started successfully, False otherwise.</returns>
        public static bool BeginRecording(float maxDuration)
        {
            // Passing null selects the default device, in this call and in every other Microphone
            // call here.
            if (Microphone.IsRecording(null) == true)
            {
                Debug.Log("Already recording");
                return false;
            }

            if (HasMicrophone() == false)
            {
                Debug.Log("No microphone found");
                return false;
            }

            frequency = GetFrequency();
            // Recording does not loop, so it stops by itself once the rounded-up maximum seconds
            // are filled.
            audioClip = Microphone.Start(null, false, Mathf.CeilToInt(maxDuration), frequency);
            Debug.Log("Began recording");
            return true;
        }

        /// <summary>
        /// Ends the current microphone recording session and returns the recorded audio data.
        /// </summary>
        /// <returns>
        /// The recorded audio data. Returns null if no microphone recording session was started.
        /// </returns>
        public static AudioData EndRecording()
        {
            if (audioClip == null)
            {
                Debug.Log("Not recording");
                return null;
            }

            // The write position must be read before End, since ending the recording makes it
            // unusable.
            int position = Microphone.GetPosition(null);
            Microphone.End(null);
            Crop(audioClip, position, out var data, out var channels, out var sampleRate);
            AudioData audioData = new AudioData(data, channels, sampleRate);

            // The clip is destroyed and the reference dropped because its samples now live in the
            // returned data; the forced collection frees the large float array right away.
            Object.Destroy(audioClip);
            audioClip = null;
            data = null;
            System.GC.Collect();

            Debug.Log("Finished recording");
            return audioData;
        }

        /// <summary>
        /// Calculates the absolute average of the current microphone audio data and returns it.
        /// </summary>
        /// <param name="position">The position in the audio clip.</param>
        /// <returns>
        /// The absolute average of the current microphone audio data.
        /// Returns 0 if there is no ongoing microphone recording session.
        /// </returns>
        public static float GetCurrentAbs(out int position)
        {
            position = 0;

            if (audioClip == null) return 0.0f;

            position = Microphone.GetPosition(null);

            // Until a full window has been recorded no level is reported, which keeps the read
            // from starting before the clip's first sample.
            if (position < Buffer.Length) return 0;

            audioClip.GetData(Buffer, position - Buffer.Length);
            float abs = FloatAudioDataHelper.CalculateAbs(Buffer, 0, Buffer.Length);
            return abs;
        }

        /// <summary>
        /// Check the current microphone recording session.
        /// </summary>
        /// <returns>
        /// TRUE if there is a ongoing microphone recording session.
        /// Otherwise, FALSE.
        /// </returns>
        public static bool IsRecording() { return Microphone.IsRecording(null); }

        /// <summary>
        /// Crops the specified source audio clip to the specified last position.
        /// </summary>
        /// <param name="source">The source audio clip.</param>
        /// <param name="lastPosition">The last position to crop the audio clip.</param>
        /// <param name="destinationData">The cropped audio data.</param>
        /// <param name="channels">The number of channels in the cropped audio data.</param>
        /// <param name="sampleRate">The sample rate of the cropped audio data.</param>
        private static void Crop(AudioClip source, int lastPosition, out float[] destinationData, out int channels, out int sampleRate)
        {
            channels = source.channels;
            sampleRate = source.frequency;

            int samples = source.samples;

            // Position 0 is taken as a full clip, since a non-looping recording that filled up
            // reports 0; length is in samples times channels.
            int length = (lastPosition == 0 || lastPosition > samples ? samples : lastPosition) * channels;
            destinationData = new float[length];
            MemoryDebug.PrintAudioBufferInfo("Microphone save and crop", length, channels, sampleRate, 32);

            source.GetData(destinationData, 0);
        }

        /// <summary>
        /// Gets the sample rate to be used for recording or playback.
        /// </summary>
        /// <returns>The sample rate to be used for recording or playback.</returns>
        private static int GetFrequency()
        {
            Microphone.GetDeviceCaps(null, out var minFreq, out var maxFreq);
            var outputSampleRate = AudioSettings.outputSampleRate;

            // Caps of 0 and 0 mean any rate is supported, so the output rate is used; otherwise
            // the device maximum caps it.
            if (minFreq != 0 || maxFreq != 0)
                return Mathf.Min(maxFreq, outputSampleRate);

            return outputSampleRate;
        }

        /// <summary>
        /// Determines whether the system has any microphone devices connected.
        /// </summary>
        /// <returns>True if there are one or more microphone devices connected, False otherwise.</returns>
        private static bool HasMicrophone() { return Microphone.devices.Length > 0; }
    }
}
