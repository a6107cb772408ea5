// Stand-in of Windows speech recognition (UnityEngine.Windows.Speech): not Unity's code and no recogniser. The host
// hands it what was said; a running KeywordRecognizer raises OnPhraseRecognized when that is one of its keywords,
// a running DictationRecognizer raises DictationHypothesis and then DictationResult with the text.
using System;
using System.Collections.Generic;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High, Medium, Low, Rejected }

    public enum DictationCompletionCause { Complete, AudioQualityFailure, Canceled, TimeoutExceeded, PauseLimitExceeded, NetworkFailure, MicrophoneUnavailable, UnknownError }

    public struct PhraseRecognizedEventArgs
    {
        public readonly ConfidenceLevel confidence;
        public readonly string text;
        internal PhraseRecognizedEventArgs(string text, ConfidenceLevel confidence) { this.text = text; this.confidence = confidence; }
    }

    internal static class SpeechSystem
    {
        internal static readonly List<PhraseRecognizer> keywordRecognizers = new List<PhraseRecognizer>();
        internal static readonly List<DictationRecognizer> dictations = new List<DictationRecognizer>();

        internal static void Hear(string phrase)
        {
            foreach (var r in keywordRecognizers.ToArray()) r.Hear(phrase);
            foreach (var d in dictations.ToArray()) d.Hear(phrase);
        }
    }

    public abstract class PhraseRecognizer : IDisposable
    {
        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);
        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public bool IsRunning { get; private set; }

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            SpeechSystem.keywordRecognizers.Add(this);
        }

        public void Stop()
        {
            IsRunning = false;
            SpeechSystem.keywordRecognizers.Remove(this);
        }

        public void Dispose() => Stop();

        internal abstract void Hear(string phrase);

        protected void Raise(string text) => OnPhraseRecognized?.Invoke(new PhraseRecognizedEventArgs(text, ConfidenceLevel.High));
    }

    public sealed class KeywordRecognizer : PhraseRecognizer
    {
        readonly string[] keywords;
        /// <summary>
        /// minimumConfidence is ignored here, and every match is raised with High confidence, while
        /// Unity filters out phrases below the minimum.
        /// </summary>
        public KeywordRecognizer(string[] keywords, ConfidenceLevel minimumConfidence) { this.keywords = (string[])keywords.Clone(); }

        internal override void Hear(string phrase)
        {
            foreach (var k in keywords)
            {
                if (string.Equals(k, phrase.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    Raise(k);
                    return;
                }
            }
        }
    }

    public sealed class DictationRecognizer : IDisposable
    {
        public delegate void DictationResultDelegate(string text, ConfidenceLevel confidence);
        public delegate void DictationHypothesisDelegate(string text);
        public delegate void DictationCompletedDelegate(DictationCompletionCause cause);
        public delegate void DictationErrorHandler(string error, int hresult);

        public event DictationResultDelegate DictationResult;
        public event DictationHypothesisDelegate DictationHypothesis;
        public event DictationCompletedDelegate DictationComplete;
        public event DictationErrorHandler DictationError;

        public void Start()
        {
            if (!SpeechSystem.dictations.Contains(this)) SpeechSystem.dictations.Add(this);
        }

        public void Stop()
        {
            if (SpeechSystem.dictations.Remove(this)) DictationComplete?.Invoke(DictationCompletionCause.Complete);
        }

        public void Dispose() => Stop();

        internal void Hear(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
            {
                DictationError?.Invoke("nothing was said", 0);
                return;
            }
            DictationHypothesis?.Invoke(phrase);
            DictationResult?.Invoke(phrase, ConfidenceLevel.High);
        }
    }
}
