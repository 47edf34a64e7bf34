using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NorveVia.UI.Framework.Extensions.Doubles;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PathTextBlock
{
    /// <summary>
    /// Shortens paths, links, e-mail threat descriptions and plain text with an ellipsis so the
    /// result fits a pixel width measured by the caller's width function.
    /// </summary>
    public static class StringTrimmer
    {
        private const string Ellipsis = "...";

        /// <summary>
        /// Matches text holding From:, Subject: and Time: in that order, in any case; such text is
        /// trimmed so that its trailing part after the first "//" is kept where possible.
        /// </summary>
        private static readonly Regex EmailThreatPathPattern = new Regex(".*From:.*Subject:.*Time:.*", RegexOptions.IgnoreCase);

        /// <summary>
        /// Trims a string down to a target width using an ellipsis in the middle
        /// </summary>
        /// <param name="text">Text to trim</param>
        /// <param name="targetWidth">Target pixel width to trim text to</param>
        /// <param name="calcWidth">A function for calculating the pixel width of a string</param>
        /// <returns>A string of maximum length fitting the target width</returns>
        public static string Trim(string text, double targetWidth, Func<string, double> calcWidth)
        {
            Guard.ArgumentIsNotNull(calcWidth, nameof(calcWidth));

            // Null or empty text is returned unchanged, so a null input gives null back rather
            // than an empty string.
            if (string.IsNullOrEmpty(text) || calcWidth(text).LesserOrNearlyEqual(targetWidth))
            {
                // Nothing to trim as the text fits in the target width
                return text;
            }

            var ellipsisWidth = calcWidth(Ellipsis);
            // When even the ellipsis alone does not fit, no useful text can be shown, so an empty
            // string is returned.
            if (targetWidth.LesserOrNearlyEqual(ellipsisWidth))
            {
                // Return empty string, because target width can't fit the whole text with ellipsis
                return string.Empty;
            }

            // Surrounding whitespace is removed only after the first width check, so text that
            // already fits keeps its original spacing.
            text = text.Trim();
            if (calcWidth(text).LesserOrNearlyEqual(targetWidth))
            {
                // Nothing to trim as the text fits in the target width
                return text;
            }

            // Text with characters that are invalid in paths skips URI parsing and falls through
            // to the e-mail or plain trimming.
            if (!ContainsIllegalChars(text) && Uri.TryCreate(text, UriKind.Absolute, out var uri))
            {
                switch (uri.HostNameType)
                {
                    // Basic host type is handled as a local path such as a file URI with a drive
                    // letter.
                    case UriHostNameType.Basic:
                    {
                        return TrimLocalPath(uri, targetWidth, calcWidth);
                    }

                    case UriHostNameType.Dns:
                    case UriHostNameType.IPv4:
                    case UriHostNameType.IPv6:
                    {
                        return uri.IsUnc 
                            ? TrimUncPath(uri, targetWidth, calcWidth) 
                            : TrimUrl(uri, targetWidth, calcWidth);
                    }
                }
            }

            if (EmailThreatPathPattern.IsMatch(text))
            {
                return TrimEmailThreatPath(text, targetWidth, calcWidth);
            }

            // Plain text is trimmed from its middle outward, keeping the start and the end
            // visible.
            return TrimString(text, text.Length / 2, targetWidth, calcWidth);
        }

        /// <summary>
        /// Crops part of the given text with Ellipsis until the text fits the target width
        /// </summary>
        /// <param name="text">Text to trim</param>
        /// <param name="trimmingStartPoint">An index of the start point for trimming</param>
        /// <param name="targetWidth">Target pixel width to trim text to</param>
        /// <param name="calcWidth">A function for calculating the pixel width of a string</param>
        /// <returns>A string of maximum length fitting the target width</returns>
        private static string TrimString(string text, int trimmingStartPoint, double targetWidth, Func<string, double> calcWidth)
        {
            // Text is split at the start point; a start point of 0 leaves the left half empty, so
            // only the right side is cut.
            var leftHalf = text.Substring(0, trimmingStartPoint);
            var rightHalf = text.Substring(trimmingStartPoint);

            // A trim length starts at half of each side, with a one-character side still allowing
            // one removal; an empty side gives 0 and is never trimmed.
            var leftTrimLength = leftHalf.Length == 1 ? 1 : leftHalf.Length / 2;
            var rightTrimLength = rightHalf.Length == 1 ? 1 : rightHalf.Length / 2;

            var leftTrimmedText = string.Empty;
            var rightTrimmedText = string.Empty;

            var ellipsisText = Ellipsis;

            var canTrimLeft = leftTrimLength > 0;
            var canTrimRight = rightTrimLength > 0;

            // Binary-search style loop: each pass cuts the current trim length from the inner ends
            // of both halves next to the ellipsis.
            while (canTrimLeft || canTrimRight)
            {
                if (canTrimLeft)
                {
                    leftTrimmedText = leftHalf.Remove(leftHalf.Length - leftTrimLength, leftTrimLength);
                }

                if (canTrimRight)
                {
                    rightTrimmedText = rightHalf.Remove(0, rightTrimLength);
                }

                ellipsisText = BuildStringWithEllipsis(leftTrimmedText, rightTrimmedText);

                var currentWidth = calcWidth(ellipsisText);
                // An exact width match ends the search early.
                if (currentWidth.NearlyEqual(targetWidth))
                {
                    return ellipsisText;
                }

                // Too short: the cut was too large, so the trim length is halved (or reduced by
                // one below 2) and retried on the same halves.
                if (currentWidth < targetWidth)
                {
                    if (canTrimLeft)
                    {
                        leftTrimLength -= leftTrimLength < 2 ? 1 : leftTrimLength / 2;
                        canTrimLeft = leftTrimLength > 0;
                    }

                    if (canTrimRight)
                    {
                        rightTrimLength -= rightTrimLength < 2 ? 1 : rightTrimLength / 2;
                        canTrimRight = rightTrimLength > 0;
                    }
                }
                else
                {
                    // Too wide: the cut is kept and the next cut is half of what remains on that
                    // side.
                    if (canTrimLeft)
                    {
                        leftHalf = leftTrimmedText;
                        leftTrimLength = leftHalf.Length == 1 ? 1 : leftHalf.Length / 2;
                        canTrimLeft = leftTrimLength > 0;
                    }

                    if (canTrimRight)
                    {
                        rightHalf = rightTrimmedText;
                        rightTrimLength = rightHalf.Length == 1 ? 1 : rightHalf.Length / 2;
                        canTrimRight = rightTrimLength > 0;
                    }
                }
            }

            // If even the last candidate overflows, nothing fitting was found and an empty string
            // is returned.
            if (calcWidth(ellipsisText) > targetWidth)
            {
                return string.Empty;
            }

            // Tries restoring the last cut on one side only and keeps whichever variant fits and
            // is wider, preferring the left.
            var leftTrimmedTextWithEllipsis = BuildStringWithEllipsis(leftHalf, rightTrimmedText);
            var leftTrimmedWidth = calcWidth(leftTrimmedTextWithEllipsis);

            var rightTrimmedTextWithEllipsis = BuildStringWithEllipsis(leftTrimmedText, rightHalf);
            var rightTrimmedWidth = calcWidth(rightTrimmedTextWithEllipsis);

            // Try to choose the best option that fits in the target
            bool useLeftTrailing = leftTrimmedWidth.LesserOrNearlyEqual(targetWidth)
                && (rightTrimmedWidth > targetWidth || leftTrimmedWidth.LargerOrNearlyEqual(rightTrimmedWidth));
            if (useLeftTrailing)
            {
                return leftTrimmedTextWithEllipsis;
            }

            bool useRightTrailing = rightTrimmedWidth.LesserOrNearlyEqual(targetWidth);
            if (useRightTrailing)
            {
                return rightTrimmedTextWithEllipsis;
            }

            return ellipsisText;
        }

        /// <summary>
        /// Specific trimming algorithm for email messages with threats.
        /// Trims (if needed) query before trimming the whole email.
        /// </summary>
        /// <param name="text">Text to trim</param>
        /// <param name="targetWidth">Target pixel width to trim text to</param>
        /// <param name="calcWidth">A function for calculating the pixel width of a string</param>
        /// <returns>A string of maximum length fitting the target width</returns>
        private static string TrimEmailThreatPath(string text, double targetWidth, Func<string, double> calcWidth)
        {
            var emailPart = text;
            var queryPart = string.Empty;

            // Only the first "//" splits the text; everything from it onward is the part kept
            // intact when space allows.
            var querySeparatorIndex = text.IndexOf("//", StringComparison.Ordinal);
            if (querySeparatorIndex >= 0)
            {
                emailPart = text.Substring(0, querySeparatorIndex);
                queryPart = text.Substring(querySeparatorIndex);
            }

            var queryPartWidth = calcWidth(queryPart);

            var ellipsisWidth = calcWidth(Ellipsis);
            // When the trailing part plus an ellipsis leaves no room, the leading part is dropped
            // and the trailing part is cut from its start.
            if ((queryPartWidth + ellipsisWidth).LargerOrNearlyEqual(targetWidth))
            {
                // Trim everything but query part
                emailPart = string.Empty;
                queryPart = TrimString(queryPart, 0, targetWidth, calcWidth);
            }
            else
            {
                // Cutting starts at the last character, so the leading part loses its end and
                // keeps its beginning.
                var leftIndexMargin = emailPart.Length - 1;
                var widthForEmail = targetWidth - queryPartWidth;
                emailPart = TrimString(emailPart, leftIndexMargin, widthForEmail, calcWidth).Trim();
            }

            return emailPart + queryPart;
        }

        private static string BuildStringWithEllipsis(string leftHalf, string rightHalf)
        {
            return leftHalf + Ellipsis + rightHalf;
        }

        /// <summary>
        /// Used to keep text that cannot be a path away from URI parsing.
        /// </summary>
        private static bool ContainsIllegalChars(string path)
        {
            return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>
        /// Restores original separators in segment's names in case if it was removed by c# Uri parser
        /// </summary>
        /// <param name="segments">An arrays of segments</param>
        /// <param name="targetPath">An initial path string</param>
        /// <returns>A list of original segments</returns>
        private static List<string> PreserveSeparators(List<string> segments, string targetPath)
        {
            // Restores characters that URI parsing turned into "/" in a segment by reading the
            // character at the same end position in the original string.
            for (var i = 0; i < segments.Count; i++)
            {
                // Unescaping of original string is needed for the proper restoration of separators.
                segments[i] = Uri.UnescapeDataString(segments[i]);

                // Replacing substring.Length-th characters with "/" in the original targetPath of the segment to preserve original separator in the given segment.
                var substringLength = segments.Take(i + 1).Sum(s => s.Length);
                // Segments whose summed length runs past the original string have no matching
                // character, so they keep their "/".
                if (substringLength > targetPath.Length)
                {
                    continue;
                }

                var separator = targetPath.Substring(substringLength - 1, 1);
                segments[i] = segments[i].Replace("/", separator);
            }

            return segments;
        }

        /// <summary>
        /// Keeps the first and last segment whole where possible and trims the middle; if there is
        /// no room, the last segment is cut from its start, then the root from its end.
        /// </summary>
        private static string Trim(Uri uri, List<string> segments, double targetWidth, Func<string, double> calcWidth)
        {
            var separatedSegments = PreserveSeparators(segments, uri.OriginalString);

            var root = separatedSegments.First();
            var middle = string.Empty;
            var last = separatedSegments.Last();

            var lastSegmentWidth = calcWidth(last);
            var rootSegmentWidth = calcWidth(root);
            var middleWidth = targetWidth - rootSegmentWidth - lastSegmentWidth;
            // The middle is every segment between the first and the last one, repeated names included.
            var middleSegments = separatedSegments.Skip(1).Take(separatedSegments.Count - 2).ToList();

            if (middleWidth > 0 && middleSegments.Any())
            {
                middle = middleSegments.Aggregate((res, segment) => res + segment);
                middle = TrimString(middle, middle.Length / 2, middleWidth, calcWidth);
            }
            else
            {
                var lastSegmentWidthLimit = targetWidth - rootSegmentWidth;
                if (lastSegmentWidthLimit > 0)
                {
                    last = TrimString(last, 0, lastSegmentWidthLimit, calcWidth);
                }
                else
                {
                    last = string.Empty;
                    var leftIndexMargin = root.Length - 1;
                    root = TrimString(root, leftIndexMargin, targetWidth, calcWidth);
                }
            }

            return root + middle + last;
        }

        private static string TrimLocalPath(Uri uri, double targetWidth, Func<string, double> calcWidth)
        {
            // The first segment is skipped, so the root is the first segment after it.
            var segments = uri.Segments.Skip(1).ToList();
            return Trim(uri, segments, targetWidth, calcWidth);
        }

        private static string TrimUncPath(Uri uri, double targetWidth, Func<string, double> calcWidth)
        {
            var segments = uri.Segments.ToList();
            // The host is put back as a leading double backslash segment so the server name stays
            // visible.
            segments[0] = @"\\" + uri.Host + "/";
            return Trim(uri, segments, targetWidth, calcWidth);
        }

        private static string TrimUrl(Uri uri, double targetWidth, Func<string, double> calcWidth)
        {
            var segments = uri.Segments.ToList();

            // Workaround for File scheme when Host property is empty
            var port = uri.IsDefaultPort ? string.Empty : $":{uri.Port}";
            segments[0] = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}{port}/";

            segments = PreserveSeparators(segments, uri.OriginalString);

            var root = segments.First();
            var middle = string.Empty;
            var last = string.Empty;

            var rootSegmentWidth = calcWidth(root);

            var middleWidth = targetWidth - rootSegmentWidth;
            var middleSegments = segments.Skip(1).ToList();

            if (middleWidth > 0 && middleSegments.Any())
            {
                middle = middleSegments.Aggregate((res, segment) => res + segment);
                var middleWidthWithEllipsis = calcWidth(middle);
                // The path and the query are only filled in together when the whole path fits.
                if (middleWidthWithEllipsis > middleWidth)
                {
                    middle = TrimString(middle, middle.Length / 2, middleWidth, calcWidth);
                }
                else if (!string.IsNullOrEmpty(uri.Query))
                {
                    var queryWidth = targetWidth - rootSegmentWidth - middleWidthWithEllipsis;
                    if (queryWidth > 0)
                    {
                        // The query is cut starting from its last character, keeping its
                        // beginning.
                        var leftIndexMargin = uri.Query.Length - 1;
                        last = TrimString(uri.Query, leftIndexMargin, queryWidth, calcWidth);
                    }
                }
            }
            else
            {
                // Without room past the root, the root alone is cut from its end and the path is
                // left out.
                var leftIndexMargin = root.Length - 1;
                root = TrimString(root, leftIndexMargin, targetWidth, calcWidth);
            }

            return root + middle + last;
        }
    }
}
