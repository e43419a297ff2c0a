/*
 * Declares menu loading in three overloads, item lookup by name, and a per-key context-switch
 * check.
 */
using System.Collections.Generic;

namespace EvnoVel
{
    internal interface IToolbar
    {
        bool LoadMenu();

        bool LoadMenu(bool reloadConfiguration, bool disable);

        void LoadMenu(IList<Menu> menuItems);

        bool CanMenuItemChangeOnContextSwitch(string key);

        Menu MenuItem(string name);
    }
}
