/*
 * Maps each menu item view model type to one of six configurable styles, so a single item
 * container can render separators, commands, checkable items, submenus and custom content.
 */
using System.Windows;
using System.Windows.Controls;
using MiveLia.Viper.ViewModels.Menu;

namespace MiveLia.Modules.ViperProject.Selectors
{
    public class MenuItemStyleSelector : StyleSelector
    {
        public Style SeparatorItemStyle { get; set; } = null!;
        public Style CommandItemStyle { get; set; } = null!;
        public Style ReactiveCommandItemStyle { get; set; } = null!;
        public Style CheckableItemStyle { get; set; } = null!;
        public Style SubMenuItemStyle { get; set; } = null!;
        public Style CustomContentItemStyle { get; set; } = null!;

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Arms are tested top to bottom and the first matching type decides. Items of none of
            // these types, including null, get whatever the base StyleSelector returns.
            return item switch
            {
                SeparatorMenuItemViewModel _ => SeparatorItemStyle,
                CommandMenuItemViewModel _ => CommandItemStyle,
                ReactiveCommandMenuItemViewModel _ => ReactiveCommandItemStyle,
                CheckableMenuItemViewModel _ => CheckableItemStyle,
                SubMenuItemViewModel _ => SubMenuItemStyle,
                CustomContentMenuItemViewModel _ => CustomContentItemStyle,
                _ => base.SelectStyle(item, container),
            };
        }
    }
}
