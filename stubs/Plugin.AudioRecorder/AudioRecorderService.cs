// Stand-in for Plugin.AudioRecorder's AudioRecorderService: the microphone is a device, so a
// recording is silence, written as a PCM WAV file as long as the recorder was on.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    /// <summary>
    /// Records from the (silent) microphone into a WAV file in the temporary folder.
    /// </summary>
    public class AudioRecorderService
    {
        #region Fields
        private const int SampleRate = 16000;
        private TaskCompletionSource<string> _recording;
        private DateTime _startTime;
        #endregion

        #region Properties
        public bool IsRecording
        {
            get { return _recording != null; }
        }
        #endregion

        /// <summary>
        /// Starts recording. The returned task completes once the microphone is on; the task it
        /// holds completes with the recording's file path when the recording stops.
        /// </summary>
        public Task<Task<string>> StartRecording()
        {
            if (_recording == null)
            {
                _recording = new TaskCompletionSource<string>();
                _startTime = DateTime.UtcNow;
            }
            return Task.FromResult(_recording.Task);
        }

        /// <summary>
        /// Stops recording and writes the file: 16 kHz mono 16-bit silence for the time recorded.
        /// </summary>
        public Task StopRecording()
        {
            var recording = _recording;
            if (recording != null)
            {
                _recording = null;
                var seconds = (DateTime.UtcNow - _startTime).TotalSeconds;
                var filePath = Path.Combine(Path.GetTempPath(), "ARS_recording.wav");
                File.WriteAllBytes(filePath, SilentWave((int)(seconds * SampleRate)));
                recording.SetResult(filePath);
            }
            return Task.CompletedTask;
        }

        private static byte[] SilentWave(int sampleCount)
        {
            var dataLength = sampleCount * 2;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
