/*
 * Builds a side-panel message from a title, optional line and block texts, up to two links and an
 * action button, and hides each part that is missing. The shorter constructors chain into the full
 * one, passing empty text and null buttons. Each clickable part keeps a ButtonDef whose callback
 * receives this pane when clicked. The close button hides the shared side panel instead.
 */
using System;
using System.Windows;

namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for MessagePane.xaml
    /// </summary>
    public sealed partial class MessagePane : EnhancedUserControl
    {
        public MessagePane(string title, string theOnlyText) : this(title, theOnlyText, string.Empty, null, null, null)
        {
        }

        public MessagePane(string title, string lineText, string blockText) : this(title, lineText, blockText, null, null, null)
        {
        }

        public MessagePane(string title, string theOnlyText, ButtonDef actionDef) : this(title, theOnlyText, string.Empty, null, null, actionDef)
        {
        }

        public MessagePane(string title, string lineText, string blockText, ButtonDef link1, ButtonDef link2, ButtonDef actionButton)
        {
            InitializeComponent();

            TitleText.Text = title;
            Line.Text = lineText;
            Block.Text = blockText;

            mLink1 = link1;
            mLink2 = link2;
            mActionBtn = actionButton;

            // The check is against string.Empty, not null, so a null text stays visible. For
            // example, the two-argument constructor passes empty block text, so Block collapses.
            if (lineText == string.Empty)
                Line.Visibility = Visibility.Collapsed;
            if (blockText == string.Empty)
                Block.Visibility = Visibility.Collapsed;

            // A link is shown only when both the definition and its Action are non-null. A
            // ButtonDef with a null Action collapses the link just like a missing one.
            if (link1?.Action != null)
                Link1Text.Inlines.Add(link1.Text);
            else
                Link1.Visibility = Visibility.Collapsed;

            if (link2?.Action != null)
                Link2Text.Inlines.Add(link2.Text);
            else
                Link2.Visibility = Visibility.Collapsed;

            if (actionButton?.Action != null)
                cmdAction.Content = actionButton.Text;
            else
                cmdAction.Visibility = Visibility.Collapsed;

            // The close label is set from resources whatever the arguments are, so the close
            // button always appears.
            cmdCancel.Content = Properties.Resources.CloseButton;
        }

        /// <summary>
        /// Pairs a label with a callback that receives the clicked pane, so one callback can act on
        /// whichever pane it belongs to.
        /// </summary>
        public sealed class ButtonDef
        {
            public ButtonDef(string text, Action<MessagePane> action)
            {
                Text = text;
                Action = action;
            }

            public string Text
            {
                get;
            }

            public Action<MessagePane> Action
            {
                get;
            }
        }

        void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides the whole side panel singleton, not just this control.
            MFGInterop.SidePanel.Instance.HidePanel();
        }

        private void CmdAction_Click(object sender, RoutedEventArgs e)
        {
            mActionBtn?.Action(this);
        }

        private void CmdLink1_Click(object sender, RoutedEventArgs e)
        {
            mLink1?.Action(this);
        }

        private void CmdLink2_Click(object sender, RoutedEventArgs e)
        {
            mLink2.Action(this);
        }

        private readonly ButtonDef mActionBtn;
        private readonly ButtonDef mLink1;
        private readonly ButtonDef mLink2;
    }
}
