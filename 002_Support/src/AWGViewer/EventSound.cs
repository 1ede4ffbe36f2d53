/*
 * Plays one WAV file from the program's startup folder as a looping sound. The file is loaded
 * once, and a load failure is only written to the console. The soundActive flag turns repeated
 * play or stop calls into no-ops, so a running loop is never restarted.
 */
using System;
using System.Media;
using System.Windows.Forms;

namespace AWGViewer
{
    public class EventSound
    {
        bool soundActive = false;
        SoundPlayer player = new SoundPlayer();
        public EventSound()
        {
            try
            {
                player.SoundLocation = System.IO.Path.Combine(Application.StartupPath, "FeuerSireneOk.wav");
                player.Load();
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " " + ex);
            }
        }
        public void play()
        {
            if (!soundActive)
            {
                player.PlayLooping();
                soundActive = true;
            }
        }
        public void stop()
        {
            if (soundActive)
            {
                player.Stop();
                soundActive = false;
            }
        }
    }
}
