using System.Collections.Generic;
using System.Windows.Input;

namespace WDMenu.Functions
{
    /// <summary>
    /// A menu entry with a text, a command and children; it always holds a list of children.
    /// </summary>
    public class MenuOption : MenuItem, IMenuOption
    {
        #region Fields
        private string _text;
        private IList<IMenuItem> _children;
        #endregion

        public MenuOption(string text, IEnumerable<IMenuItem> children, ICommand command)
        {
            _text = text;
            // The children are copied into a new list, so later changes to the passed sequence do
            // not reach the menu. Null gives an empty list.
            _children = new List<IMenuItem>(children ?? new IMenuItem[0]);
            this.Command = command;
        }

        #region Properties
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyPropertyChanged(() => Text);
            }
        }

        public object Tag { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public IList<IMenuItem> Children
        {
            get { return _children; }
            set
            {
                // The setter keeps the given list itself, not a copy.
                _children = value;
                NotifyPropertyChanged(() => Children);
            }
        }
        #endregion
    }
}
