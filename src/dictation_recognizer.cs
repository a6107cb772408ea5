using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows.Speech;

public class dictation_recognizer : MonoBehaviour
{
    /// <summary>
    /// This is a container to store the raw transcriptions.
    /// Raw transcription is the recognized words of speech that are directly returned without any modification.
    /// </summary>
    [SerializeField] private Text m_Recognitions; 
    
    /// <summary>
    /// This is the container to store the hypotheses. A hypothesis is words matched against possible phrases that can come before the speech recognizer finalizes the utterance.
    /// </summary>
    [SerializeField] private Text m_Hypotheses;
    
    private DictationRecognizer m_DictationRecognizer;
    // Start is called before the first frame update

    private void Start()
    {
        m_DictationRecognizer = new DictationRecognizer();

        // This event is fired after the user pauses, typically at the end of a sentence or phrase. 
        m_DictationRecognizer.DictationResult += (text, confidence) =>
        {
            Debug.LogFormat("Dictation result: {0}", text);
            // Each final result goes on its own line, and the text keeps growing because nothing
            // here clears it.
            m_Recognitions.text += text + "\n";
        };

        m_DictationRecognizer.DictationHypothesis += (text) =>
        {
            Debug.LogFormat("Dictation hypothesis: {0}", text);
            // Hypotheses are appended with no separator and are never reset when a result arrives,
            // so partial guesses pile up.
            m_Hypotheses.text += text;
        };

        m_DictationRecognizer.DictationComplete += (completionCause) =>
        {
            // A normal completion is not logged; every other cause is reported as an error.
            if (completionCause != DictationCompletionCause.Complete)
            {
                Debug.LogErrorFormat("Dictation completed unsuccessfully: {0}.", completionCause);
            }
        };
        
         m_DictationRecognizer.DictationError += (error, hresult) =>
         {
             Debug.LogErrorFormat("Dictation error: {0}; HResult = {1}.", error, hresult);
         };

         m_DictationRecognizer.Start();
    }

    private void OnDestroy()
    {
        m_DictationRecognizer.Stop();
        m_DictationRecognizer.Dispose();
    }
}
