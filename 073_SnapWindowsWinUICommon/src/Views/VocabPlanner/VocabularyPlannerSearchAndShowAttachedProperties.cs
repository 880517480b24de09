/*
 * Attached properties that keep a RichEditBox's plain text in two-way sync with a RawWords string
 * and colour invalid words red from a ValidatedWords list. Setting RawWords writes the text into
 * the document, and typing raises TextChanged, which copies the text back into RawWords. A private
 * IsUpdating flag on the same box stops that copy-back from returning through the change callback.
 * Both change callbacks detach the TextChanged handler while they edit the document and attach it
 * again afterwards. So the handler is first hooked up by the first change to either property.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.VocabPlanner;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

internal sealed class VocabularyPlannerSearchAndShowAttachedProperties
{
    #region IsUpdating

    // ReSharper disable once InconsistentNaming
    private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(VocabularyPlannerSearchAndShowAttachedProperties), new PropertyMetadata(false));

    private static bool IsUpdating(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsUpdatingProperty);
    }

    private static void SetIsUpdating(DependencyObject obj, bool value)
    {
        obj.SetValue(IsUpdatingProperty, value);
    }
    #endregion

    #region Validated words list

    public static readonly DependencyProperty ValidatedWords =
        DependencyProperty.RegisterAttached("ValidatedWords",
            typeof(IList<VocabularyFilterWord>),
            typeof(VocabularyPlannerSearchAndShowAttachedProperties),
            new PropertyMetadata(null, OnValidatedWordsChanged));

    public static IList<VocabularyFilterWord> GetValidatedWords(DependencyObject obj)
    {
        return (IList<VocabularyFilterWord>)obj.GetValue(ValidatedWords);
    }

    public static void SetValidatedWords(DependencyObject obj, IList<VocabularyFilterWord> value)
    {
        obj.SetValue(ValidatedWords, value);
    }

    #endregion

    #region RawWords

    public static readonly DependencyProperty RawWords =
        DependencyProperty.RegisterAttached("RawWords",
            typeof(string),
            typeof(VocabularyPlannerSearchAndShowAttachedProperties),
            new PropertyMetadata(null, OnRawWordsChanged));

    public static string? GetRawWords(DependencyObject obj)
    {
        return (string)obj.GetValue(RawWords);
    }

    public static void SetRawWords(DependencyObject obj, string? value)
    {
        obj.SetValue(RawWords, value);
    }

    /// <summary>
    /// Targets other than a RichEditBox are ignored.
    /// </summary>
    private static void OnRawWordsChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        if (source is not RichEditBox richEditBox)
        {
            return;
        }

        // The change came from RichEditBox_TextChanged, so the document already holds this text.
        if (IsUpdating(richEditBox))
        {
            return;
        }

        // Removing before adding keeps one subscription per box however often this runs, and keeps
        // the handler detached during SetText.
        richEditBox.TextChanged -= RichEditBox_TextChanged;
        richEditBox.Document.SetText(TextSetOptions.None, e.NewValue as string);
        richEditBox.TextChanged += RichEditBox_TextChanged;
    }

    private static void RichEditBox_TextChanged(object sender, RoutedEventArgs e)
    {
        if (sender is not RichEditBox richEditBox)
        {
            return;
        }

        richEditBox.Document.GetText(TextGetOptions.None, out var text);
        // The flag surrounds the write so OnRawWordsChanged sees it and does not push the same
        // text back into the document.
        SetIsUpdating(richEditBox, true);
        SetRawWords(richEditBox, text);
        SetIsUpdating(richEditBox, false);
    }

    #endregion

    #region Validated words

    private static void OnValidatedWordsChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        if (source is not RichEditBox richEditBox)
        {
            return;
        }

        // A null value or another type leaves the existing colours untouched.
        if (e.NewValue is not IList<VocabularyFilterWord> validatedWords)
        {
            return;
        }

        richEditBox.TextChanged -= RichEditBox_TextChanged;
        richEditBox.Document.GetText(TextGetOptions.None, out var fullText);
        // Everything is reset to black first, so words that became valid lose the red from an
        // earlier pass.
        richEditBox.Document.GetRange(0, fullText.Length).CharacterFormat.ForegroundColor =
            Microsoft.UI.Colors.Black;
        foreach (var word in validatedWords)
        {
            if (!word.IsValid)
            {
                // GetRange takes start and end positions, so a word with Start 4 and End 9 colours
                // five characters.
                richEditBox.Document.GetRange(word.Start, word.End).CharacterFormat.ForegroundColor = Microsoft.UI.Colors.Red;
            }
        }

        richEditBox.TextChanged += RichEditBox_TextChanged;
    }

    #endregion
}
