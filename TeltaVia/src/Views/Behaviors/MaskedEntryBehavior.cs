/*
 * Formats an Entry's text as the user types by inserting the mask's literal characters at fixed
 * indexes. Every mask character other than 'X' is recorded by index in _positions. On each
 * TextChanged the handler optionally normalizes the text as a phone number, inserts each missing
 * literal and writes the result back. That write raises TextChanged again until the text stops
 * changing.
 */
using Xamarin.Forms;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TeltaVia.Views.Behaviors
{
    public class MaskedEntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Matches every character that is not a digit, so Replace with an empty string keeps only
        /// digits.
        /// </summary>
        private static readonly Regex DigitsOnly = new Regex(@"[^\d]");

        private string _mask = "";
        private IDictionary<int, char> _positions;
        private bool _maskPositionsCreated = false;

        public string Mask
        {
            get => _mask;
            set { _mask = value; SetMaskPositions(); }
        }

        public bool IsPhone { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// For example, mask "XXX-XX" records {3:'-'}. A null or empty mask clears the positions,
        /// and the handler then leaves text untouched.
        /// </summary>
        private void SetMaskPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();
            for (var i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                    positions.Add(i, Mask[i]);
            }

            _positions = positions;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!(sender is Entry entry))
            {
                return;
            }

            var text = entry.Text;

            if (!string.IsNullOrWhiteSpace(Mask) && !_maskPositionsCreated)
            {
                SetMaskPositions();
                _maskPositionsCreated = true;
            }

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
            {
                return;
            }

            // Past the mask length with a +7 prefix, the last character is dropped, and the
            // resulting TextChanged reformats. The mask is non-empty here, so text has at least
            // two characters and Substring stays in range.
            if (text.Length > Mask.Length && text.Substring(0, 2) == "+7")
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            if (IsPhone)
            {
                text = CleanAndNormalizePhone(text);
            }

            // Example with mask "+X XXX" and IsPhone: typing 8912 normalizes to 7912. Index 0
            // inserts '+' to give +7912, then index 2 inserts a space to give +7 912.
            foreach (var position in _positions)
            {
                if (text.Length >= (position.Key + 1))
                {
                    var newChar = position.Value.ToString();

                    if (text.Substring(position.Key, 1) != newChar)
                        text = text.Insert(position.Key, newChar);
                }
            }

            // Writing only on a change is what ends the chain of re-raised TextChanged events.
            if (entry.Text != text)
                entry.Text = text;
        }

        /// <summary>
        /// A leading 8 becomes +7 before stripping, so 89121234567 becomes 79121234567. The plus
        /// sign is stripped too and returns only through a mask literal. Blank input is returned
        /// unchanged.
        /// </summary>
        public static string CleanAndNormalizePhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return phone;
            }

            if (phone[0] == '8')
            {
                phone = "+7" + phone.Substring(1);
            }

            phone = DigitsOnly.Replace(phone, "");

            return phone;
        }
    }
}
