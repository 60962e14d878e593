// Stands in for Android.App.AlertDialog (Mono.Android): a shown dialog is kept (ActivityLauncher.Dialogs) and
// printed; a run taps a button with GetButton((int)DialogButtonType.Positive).PerformClick().
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        private readonly Context _context;
        private Button _positive;
        private Button _negative;

        private AlertDialog(Builder builder)
            : this(builder.Context, Text(builder.Context, builder.TitleId), Text(builder.Context, builder.MessageId), builder.View)
        {
            SetButton((int)DialogButtonType.Positive, Text(builder.Context, builder.PositiveText), builder.PositiveHandler);
            SetButton((int)DialogButtonType.Negative, Text(builder.Context, builder.NegativeText), builder.NegativeHandler);
        }

        /// <summary>A dialog the system builds itself (DatePickerDialog): the texts are given, the buttons set with SetButton.</summary>
        protected AlertDialog(Context context, string title, string message = null, View view = null)
        {
            _context = context;
            Title = title;
            Message = message;
            View = view;
        }

        public event EventHandler CancelEvent;

        public string Title { get; }

        public string Message { get; }

        public View View { get; }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            ActivityLauncher.ShowDialog(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
        }

        /// <summary>Dismisses the dialog as the back button does, raising CancelEvent.</summary>
        public void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Null when the dialog has no such button.</summary>
        public Button GetButton(int whichButton)
        {
            return whichButton == (int)DialogButtonType.Positive ? _positive : whichButton == (int)DialogButtonType.Negative ? _negative : null;
        }

        /// <summary>A null text leaves the dialog without that button.</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = text == null ? null : new Button(_context) { Text = text };
            if (button != null)
            {
                button.Click += (s, e) =>
                {
                    Dismiss();
                    handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                };
            }

            if (whichButton == (int)DialogButtonType.Positive)
                _positive = button;
            else if (whichButton == (int)DialogButtonType.Negative)
                _negative = button;
        }

        private static string Text(Context context, int id)
        {
            return id == 0 ? null : context.Resources.FindString(id);
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
                Context = context;
            }

            internal Context Context { get; }

            internal int TitleId { get; private set; }

            internal int MessageId { get; private set; }

            internal int PositiveText { get; private set; }

            internal EventHandler<DialogClickEventArgs> PositiveHandler { get; private set; }

            internal int NegativeText { get; private set; }

            internal EventHandler<DialogClickEventArgs> NegativeHandler { get; private set; }

            internal View View { get; private set; }

            public Builder SetTitle(int titleId)
            {
                TitleId = titleId;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                MessageId = messageId;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                PositiveText = textId;
                PositiveHandler = handler;
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                NegativeText = textId;
                NegativeHandler = handler;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                // The argument is ignored in this stub, unlike Android, where a dialog made not
                // cancelable is not closed by the back button or a touch outside it; here Cancel
                // still dismisses any dialog and raises CancelEvent.
                return this;
            }

            public Builder SetView(View view)
            {
                View = view;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
