/*
 * Attached properties that rewrite a TextBlock's inlines so URL-like text becomes clickable
 * Hyperlinks that open through the shell. Turning AutoLink on subscribes to the TextBlock's Text
 * changes through a DependencyPropertyDescriptor. Each change clears the inlines and rebuilds them
 * from plain Runs and Hyperlinks cut at the regex match. When no URL is found but a Link value is
 * set, the whole text becomes one hyperlink to that value. The tracked TextBlock, the descriptor
 * and the link value live in static fields shared by all users of the behavior.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PelsaVik.WindowsPresentation.Behaviors
{
    /// <summary>
    /// State is held in static fields, so only the last TextBlock that got AutoLink=true or
    /// changed its Text is tracked.
    /// </summary>
    public class AutoHyperlinkBehavior
    {
        /// <summary>
        /// Only a change to true does anything in OnAutoLinkChanged, which starts tracking Text on
        /// the TextBlock. A change back to false is ignored.
        /// </summary>
        public static readonly DependencyProperty AutoLinkProperty =
            DependencyProperty.RegisterAttached("AutoLink", typeof(bool), typeof(AutoHyperlinkBehavior),
                new PropertyMetadata(false, OnAutoLinkChanged));

        /// <summary>
        /// Fallback target, used only when the text holds no regex match.
        /// </summary>
        public static readonly DependencyProperty LinkProperty =
            DependencyProperty.RegisterAttached("Link", typeof(string), typeof(AutoHyperlinkBehavior),
                                                new PropertyMetadata(string.Empty, OnLinkChanged));

        // match url part optional HTTP(S)://
        // match url part [\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$ (supports path and query)
        private static readonly Regex _regexUrl = new Regex(@"(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$");
        /// <summary>
        /// Set the first time AutoLink turns on for a TextBlock. OnTextBlockTextChanged uses it to
        /// unhook and rehook itself around each rebuild.
        /// </summary>
        private static DependencyPropertyDescriptor _dp;
        private static TextBlock _textBlock;
        private static string _linkValue;

        public static bool GetAutoLink(DependencyObject d)
        {
            return (bool)d.GetValue(AutoLinkProperty);
        }

        public static void SetAutoLink(DependencyObject d, bool value)
        {
            d.SetValue(AutoLinkProperty, value);
        }

        public static string GetLink(DependencyObject d)
        {
            return (string)d.GetValue(LinkProperty);
        }

        public static void SetLink(DependencyObject d, string value)
        {
            d.SetValue(LinkProperty, value);
        }

        /// <summary>
        /// Blank values, and changes made before any TextBlock is tracked, are ignored. When
        /// AutoLink is on, passing d as sender makes the rebuild re-read Link from d. Otherwise,
        /// passing null rebuilds the already tracked TextBlock with the stored value.
        /// </summary>
        private static void OnLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(value)) return;
            if (_textBlock == null) return;

            _linkValue = value;
            OnTextBlockTextChanged(GetAutoLink(d) ? d : null, null);
        }

        private static void OnAutoLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue == false) return;
            _textBlock = d as TextBlock;
            if (_textBlock == null) return;

            _dp = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            _dp.AddValueChanged(_textBlock, OnTextBlockTextChanged);
        }

        private static Uri CreateUri(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + value);
        }

        /// <summary>
        /// The sender is a TextBlock when the descriptor fires, and that TextBlock becomes the
        /// tracked one with its own Link value. A null sender reuses the static state.
        /// </summary>
        private static void OnTextBlockTextChanged(object sender, EventArgs e)
        {
            if (sender is TextBlock changedTextBlock)
            {
                _textBlock = changedTextBlock;
                _linkValue = GetLink(changedTextBlock);
            }
            if (_textBlock == null)
                return;

            string text = _textBlock.Text;
            if (string.IsNullOrEmpty(text))
                return;

            // Unhooked during the rebuild and rehooked at the end, so the handler is not called
            // for its own edits to the content.
            _dp.RemoveValueChanged(_textBlock, OnTextBlockTextChanged);

// ReSharper disable once PossibleNullReferenceException
            _textBlock.Inlines.Clear();

            int startIndex = 0;
            bool hasInlineHyperlink = false;

            // Text before the match becomes a Run, and the match becomes a Hyperlink. startIndex
            // then moves past it so the remainder is added at the end.
            foreach (Match match in _regexUrl.Matches(text))
            {
                hasInlineHyperlink = true;

                if (match.Index != startIndex)
                {
                    var inlineText = text.Substring(startIndex, match.Index - startIndex);
                    _textBlock.Inlines.Add(new Run(inlineText));
                }

                var link = new Hyperlink(new Run(match.Value))
                {
                    NavigateUri = CreateUri(match.Value)
                };

                link.Click += OnUrlClick;
                _textBlock.Inlines.Add(link);
                startIndex = match.Index + match.Length;
            }

            // Without a URL match, the whole text links to Link. Setting startIndex to the text
            // length stops the trailing Run from duplicating it.
            if (!hasInlineHyperlink && !string.IsNullOrWhiteSpace(_linkValue))
            {
                var link = new Hyperlink(new Run(_textBlock.Text))
                {
                    NavigateUri = new Uri(_linkValue)
                };

                link.Click += OnUrlClick;
                _textBlock.Inlines.Add(link);
                startIndex = text.Length;
            }

            // Adds what follows the last match. When there was no match and no Link, this adds the
            // whole text as one Run.
            if (startIndex < text.Length)
            {
                _textBlock.Inlines.Add(new Run(text.Substring(startIndex)));
            }


            _dp.AddValueChanged(_textBlock, OnTextBlockTextChanged);
        }

        /// <summary>
        /// UseShellExecute hands the absolute URI to the shell, which opens it with the handler
        /// registered for its scheme, such as a browser for http.
        /// </summary>
        private static void OnUrlClick(object sender, RoutedEventArgs e)
        {
            var link = (Hyperlink) sender;
            var psi  = new ProcessStartInfo
            {
                FileName = link.NavigateUri.AbsoluteUri,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                CreateNoWindow = true
            };
            Process.Start(psi);
        }
    }
}
