/*
 * Models autocomplete entries as three text parts. ToString joins the parts into the full
 * completed text, and change notifications are raised when the parts change. EmailAutoCompletion
 * keeps the typed input separate from the rest of a domain that is still to be typed.
 * EmailCompletionProvider keeps one such entry per matching domain from a fixed list and updates
 * the entries in place as the input changes. SingleStringAutoCompletion holds a whole completion
 * in its first part.
 */
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Core.Extensions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.AutoCompleteTextBox
{
    public abstract class AutoCompletion : BaseViewModel
    {
        public string Item1 { get; protected set; } = string.Empty;
        public string Item2 { get; protected set; } = string.Empty;
        public string Item3 { get; protected set; } = string.Empty;

        /// <summary>
        /// Assigns all three parts before raising any notification, so a listener that reacts to
        /// Item1 already sees the new Item2 and Item3.
        /// </summary>
        protected void Update(string item1, string item2, string item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;

            RaisePropertyChanged(nameof(Item1));
            RaisePropertyChanged(nameof(Item2));
            RaisePropertyChanged(nameof(Item3));
        }

        /// <summary>
        /// The full text of the entry. AutoCompleteTextBox writes this string into its text box
        /// when the entry is the selected item.
        /// </summary>
        public override string ToString()
        {
            return Item1 + Item2 + Item3;
        }
    }

    public sealed class EmailAutoCompletion : AutoCompletion
    {
        public EmailAutoCompletion(string input, string domain)
        {
            Guard.ArgumentIsNotNull(input);
            Guard.ArgumentIsNotNull(domain);

            // Starts with an empty suggestion. The provider fills in the real suggestion right
            // after creating the entry.
            UpdateSuggestion(input, domain, string.Empty);
        }

        public string Input => Item2;
        public string Suggestion => Item3;
        public string Domain { get; private set; }

        public void UpdateSuggestion(string input, string domain, string suggestion)
        {
            Domain = domain;
            // Item1 stays empty, Item2 is the typed input, and Item3 is the part of the domain
            // still to be typed.
            Update(string.Empty, input, suggestion);
        }
    }

    public sealed class EmailCompletionProvider
    {
        public ObservableCollection<EmailAutoCompletion> AutoCompletions { get; } = new ObservableCollection<EmailAutoCompletion>();

        public void UpdateCompletions(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                AutoCompletions.Clear();
                return;
            }

            // Example: "ann@g" gives the local part "ann" and inputDomain "@g". For "ann", which
            // has no '@', inputDomain is empty; every domain starts with an empty string, so all
            // five domains are offered.
            var localPart = input.Split('@')[0];
            var inputDomain = input.Remove(0, localPart.Length);
            // Drops entries whose domain no longer starts with the typed domain part. The
            // remaining entries are updated below instead of being recreated.
            AutoCompletions.RemoveAll(c => !IsDomainSuggested(inputDomain, c.Domain));

            var suggestions = _domains.Where(domain => IsDomainSuggested(inputDomain, domain));
            foreach (var suggestedDomain in suggestions)
            {
                AddOrUpdate(input, suggestedDomain, completions: AutoCompletions);
            }
        }

        private static void AddOrUpdate(string input, string domain, ICollection<EmailAutoCompletion> completions)
        {
            // No listed domain is a prefix of another, so this matches only the entry for the same
            // domain.
            var completion = completions.FirstOrDefault(c => IsDomainSuggested(domain, c.Domain));
            if (completion is null)
            {
                completion = new EmailAutoCompletion(input, domain);
                completions.Add(completion);
            }

            UpdateSuggestion(completion, input, domain);
        }

        private static void UpdateSuggestion(EmailAutoCompletion completion, string input, string domain)
        {
            var splitted = input.Split('@');

            // With no '@' typed yet, the whole domain, '@' included, is the suggestion: "ann" plus
            // "@gmail.com".
            if (splitted.Length <= 1)
            {
                completion.UpdateSuggestion(input, domain, suggestion: domain);
            }
            else
            {
                // Example: "ann@gm" gives "@gm". "@gmail.com" starts with it, so the suggestion
                // becomes "ail.com".
                var endOfInput = '@' + splitted.Last();
                // Ignores case, as IsDomainSuggested does: "ann@G" is completed to "ann@Gmail.com".
                if (domain.StartsWith(endOfInput, StringComparison.OrdinalIgnoreCase))
                {
                    var suggestion = domain.Remove(0, endOfInput.Length);
                    completion.UpdateSuggestion(input, domain, suggestion);
                }
                else
                {
                    // When the typed tail is not the start of the domain, the entry is kept with
                    // an empty suggestion and a warning is traced.
                    Tracer.TraceWarning($"input {input} does not end with the beginning of {domain}");
                    completion.UpdateSuggestion(input, domain, suggestion: string.Empty);
                }
            }
        }

        private static bool IsDomainSuggested(string inputDomain, string domain)
        {
            return domain.StartsWith(inputDomain, StringComparison.OrdinalIgnoreCase);
        }

        private static readonly string[] _domains = new[] { "@gmail.com", "@outlook.com", "@yahoo.com", "@icloud.com", "@aol.com" };

        private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Controls);
    }

    public sealed class SingleStringAutoCompletion : AutoCompletion
    {
        /// <summary>
        /// Sets Item1 directly instead of calling Update, so no change notification is raised.
        /// Completion and ToString both return the given string.
        /// </summary>
        public static SingleStringAutoCompletion Create(string completion)
        {
            return new SingleStringAutoCompletion()
            {
                Item1 = completion
            };
        }

        public string Completion => Item1;
    }
}
