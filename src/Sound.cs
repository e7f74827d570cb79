using System;
using System.IO;
using System.Media;

namespace SMSGateway
{
    /// <summary>
    /// Plays a WAV sound held in memory, read once from the stream it is given.
    /// </summary>
    public class Sound
    {
        private SoundPlayer player;

        public Sound(Stream stream)
        {
            byte[] soundBytes = new byte[stream.Length];
            stream.Read(soundBytes, 0, soundBytes.Length);
            player = new SoundPlayer(new MemoryStream(soundBytes));
            player.Load();
        }

        public void Play()
        {
            player.Play();
        }
    }
}
