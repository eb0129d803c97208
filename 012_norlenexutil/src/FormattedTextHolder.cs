/*
 * Pairs one display unit of text with the FormattedText built from it.
 */
using Avalonia.Media;

namespace norlenex.Util;

public record FormattedTextHolder(string Text, FormattedText Formatted);
