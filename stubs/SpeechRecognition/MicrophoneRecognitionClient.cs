// Stand-in for Microsoft's speech client (Microsoft.ProjectOxford.SpeechRecognition), which NuGet does not serve
// and which needs Windows, a microphone and a retired cloud service. It is not the real client: a line typed on
// standard input stands for what was said into the microphone.
using System;

namespace Microsoft.ProjectOxford.SpeechRecognition
{
    public enum SpeechRecognitionMode { ShortPhrase }

    public class SpeechErrorEventArgs : EventArgs
    {
        public string SpeechErrorText { get; set; }
        public int SpeechErrorCode { get; set; }
    }

    public class PartialSpeechResponseEventArgs : EventArgs
    {
        public string PartialResult { get; set; }
    }

    public class SpeechResponseEventArgs : EventArgs
    {
    }

    public static class SpeechRecognitionServiceFactory
    {
        public static MicrophoneRecognitionClient CreateMicrophoneClient(SpeechRecognitionMode mode, string language, string key)
        {
            // Mode and language are ignored here, while the real client recognizes in the given
            // language.
            return new MicrophoneRecognitionClient(key);
        }
    }

    public class MicrophoneRecognitionClient : IDisposable
    {
        private string Key = null;

        public event EventHandler<PartialSpeechResponseEventArgs> OnPartialResponseReceived;
        public event EventHandler<SpeechResponseEventArgs> OnResponseReceived;
        public event EventHandler<SpeechErrorEventArgs> OnConversationError;

        public MicrophoneRecognitionClient(string key)
        {
            Key = key;
        }

        /// Hears one line of standard input: a partial result for each growing run of its words, then the response.
        /// An empty line or the end of input is silence. An empty key is refused as the service would: the
        /// conversation error ends the recognition, and no response follows it.
        public void StartMicAndRecognition()
        {
            if (string.IsNullOrEmpty(Key))
            {
                OnConversationError?.Invoke(this, new SpeechErrorEventArgs { SpeechErrorText = "Subscription key refused: the key is empty.", SpeechErrorCode = 401 });
                return;
            }
            string[] words = (Console.ReadLine() ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i <= words.Length; i++)
            {
                OnPartialResponseReceived?.Invoke(this, new PartialSpeechResponseEventArgs { PartialResult = string.Join(" ", words, 0, i) });
            }
            OnResponseReceived?.Invoke(this, new SpeechResponseEventArgs());
        }

        /// <summary>
        /// Empty here, while the real client stops the microphone.
        /// </summary>
        public void EndMicAndRecognition()
        {
        }

        public void Dispose()
        {
        }
    }
}
