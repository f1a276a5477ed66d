// Stand-in for the phone's screen recorder plug-in (gameplay video): keeps the recording's state
// and writes no video.
using System;

namespace ScreenRecording
{
    public static class ScreenRecorder
    {
        public static bool IsRecording { get; private set; }
        public static bool IsPaused { get; private set; }

        // True once a recording was stopped after starting; a new recording replaces it.
        public static bool HasRecording { get; private set; }

        // How many times the sharing view was shown.
        public static int SharingShown { get; private set; }

        public static void StartRecording()
        {
            IsRecording = true;
            IsPaused = false;
            HasRecording = false;
        }

        public static void PauseRecording() { if (IsRecording) IsPaused = true; }

        public static void ResumeRecording() { IsPaused = false; }

        public static void StopRecording()
        {
            if (IsRecording) HasRecording = true;
            IsRecording = false;
            IsPaused = false;
        }

        public static void ShowSharing()
        {
            Console.WriteLine("Sharing recorded video");
            SharingShown++;
        }

        public static void ResetForTest()
        {
            IsRecording = IsPaused = HasRecording = false;
            SharingShown = 0;
        }
    }
}
