/*
 * Holds a word with its Start and End positions, a Completed flag and a settable IsValid flag;
 * equality and the hash code depend only on Text.
 */
using System;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public sealed class VocabularyFilterWord
    {
        public VocabularyFilterWord(string text, int start, int end, bool completed = true)
        {
            Text = text;
            Start = start;
            End = end;
            // Every word starts as valid; IsValid is the only property that can change after
            // construction.
            IsValid = true;
            Completed = completed;
        }

        public string Text { get; }

        public int Start { get; }

        public int End { get; }

        public bool Completed { get; }

        public bool IsValid { get; set; }
        /// <summary>
        /// Start, End, Completed and IsValid are ignored, so two "cat" words at different positions
        /// compare equal and collapse into one entry in a set.
        /// </summary>
        private bool Equals(VocabularyFilterWord other)
        {
            return Text.Equals(other.Text, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var vocabObj = obj as VocabularyFilterWord;
            return vocabObj != null && Equals(vocabObj);
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }
    }
}
