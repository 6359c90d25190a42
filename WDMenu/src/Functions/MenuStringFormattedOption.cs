using System.Windows.Input;

namespace WDMenu.Functions
{
    /// <summary>
    /// A menu entry whose Text is a value put into Format, e.g. a count in "Resolve {0} conflicts".
    /// </summary>
    public class MenuStringFormattedOption : MenuOption
    {
        public MenuStringFormattedOption(string text, string format, ICommand command)
            : base(text, null, command)
        {
            this.Format = format;
        }

        #region Properties
        public string Format { get; private set; }

        /// <summary>
        /// The text the host shows: Text put into Format.
        /// </summary>
        public string FormattedText
        {
            get { return string.Format(this.Format ?? "{0}", this.Text); }
        }
        #endregion
    }
}
