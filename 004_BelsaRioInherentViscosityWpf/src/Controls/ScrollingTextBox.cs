using System;
using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ScrollingTextBox.xaml
    /// </summary>
    public partial class ScrollingTextBox : TextBox
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Change Properties
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Scroll bars show only when the text overflows.
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// is triggered at the end of each textChanges event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The caret moves to the end first, so scrolling isn't pulled back to the caret. Any
            // change, including a user edit, jumps to the end.
            base.OnTextChanged(e);

            // to scroll to the end, you need to set CaretIndex ==> textbox.Text.Length
            CaretIndex = Text.Length;

            // after that, any method to scroll will be oK
            this.ScrollToEnd();
        }
    }
}
