// Stand-in for Google.Cloud.Speech.V1: the speech context and recognition alternative types the app uses.
using System.Collections.Generic;

namespace Google.Cloud.Speech.V1
{
    /// <summary>Hint phrases for recognition.</summary>
    public class SpeechContext
    {
        /// <summary>The phrases.</summary>
        public List<string> Phrases { get; } = new List<string>();
    }

    /// <summary>One recognition hypothesis.</summary>
    public class SpeechRecognitionAlternative
    {
        /// <summary>The recognized text.</summary>
        public string Transcript { get; set; } = "";
    }
}
