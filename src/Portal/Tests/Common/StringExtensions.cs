/*
 * Hands a string to a callback in consecutive pieces of blockSize characters, the last possibly
 * shorter.
 */
using System;

namespace QuaraNo.Cms.Portal.Tests.Common;

public static class StringExtensions
{
    public static void AsBlocks(this string text, int blockSize, Action<string> blockAction)
    {
        var textLength = text.Length;
        // blockSize must be positive for i to advance.
        for (int i = 0; i < textLength; i += blockSize)
        {
            blockAction(text.Substring(i, Math.Min(textLength - i, blockSize)));
        }
    }
}
