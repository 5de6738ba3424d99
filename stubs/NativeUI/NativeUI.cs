// Stand-in for the NativeUI menu library: menus that hold their items and take the keys pressed in
// this frame as in the game, drawn as text on standard output instead of by the game's renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
    public delegate void CheckboxChangeEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);
    public delegate void ItemListEvent(UIMenu sender, UIMenuListItem listItem, int newIndex);

    public class MenuPool
    {
        readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu) => menus.Add(menu);

        public UIMenu AddSubMenu(UIMenu parent, string text)
        {
            var child = new UIMenu(parent.Title, text) { Parent = parent };
            var item = new UIMenuItem(text);
            parent.AddItem(item);
            parent.Children[item] = child;
            Add(child);
            return child;
        }

        public void ProcessMenus()
        {
            // Only the first visible menu takes keys and is drawn; visibility is looked up again
            // after Process, so a submenu opened or a parent returned to in this frame is the one
            // drawn, whereas NativeUI's own pool runs every menu in its list.
            menus.FirstOrDefault(m => m.Visible)?.Process();
            menus.FirstOrDefault(m => m.Visible)?.Draw();
        }

        public bool IsAnyMenuOpen() => menus.Any(m => m.Visible);
        public void CloseAllMenus() => menus.ForEach(m => m.Visible = false);
        public void RefreshIndex() => menus.ForEach(m => m.Selection = 0);
    }

    public class UIMenu
    {
        internal UIMenu Parent;
        internal readonly Dictionary<UIMenuItem, UIMenu> Children = new Dictionary<UIMenuItem, UIMenu>();
        internal int Selection;

        public UIMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        internal string Title { get; }
        internal string Subtitle { get; }
        public bool Visible { get; set; }
        public List<UIMenuItem> MenuItems { get; } = new List<UIMenuItem>();

        public event ItemSelectEvent OnItemSelect;
        public event CheckboxChangeEvent OnCheckboxChange;
        public event ItemListEvent OnListChange;

        public void AddItem(UIMenuItem item) => MenuItems.Add(item);

        internal void Process()
        {
            int count = MenuItems.Count;
            UIMenuItem item = count > 0 ? MenuItems[Selection] : null;
            var list = item as UIMenuListItem;
            if (count > 0 && Game.IsKeyPressed(Keys.Up))
                Selection = (Selection + count - 1) % count;
            else if (count > 0 && Game.IsKeyPressed(Keys.Down))
                Selection = (Selection + 1) % count;
            else if (list != null && (Game.IsKeyPressed(Keys.Left) || Game.IsKeyPressed(Keys.Right)))
            {
                list.Index = (list.Index + (Game.IsKeyPressed(Keys.Left) ? list.Items.Count - 1 : 1)) % list.Items.Count;
                OnListChange?.Invoke(this, list, list.Index);
            }
            else if (item is UIMenuCheckboxItem checkbox && Game.IsKeyPressed(Keys.Return))
            {
                checkbox.Checked = !checkbox.Checked;
                OnCheckboxChange?.Invoke(this, checkbox, checkbox.Checked);
            }
            else if (item != null && Game.IsKeyPressed(Keys.Return))
            {
                OnItemSelect?.Invoke(this, item, Selection);
                if (Children.TryGetValue(item, out UIMenu child))
                {
                    Visible = false;
                    child.Visible = true;
                }
            }
            else if (Game.IsKeyPressed(Keys.Back))
            {
                Visible = false;
                if (Parent != null) Parent.Visible = true;
            }
        }

        internal void Draw()
        {
            Console.WriteLine($"== {Title}: {Subtitle} ==");
            for (int i = 0; i < MenuItems.Count; i++)
                Console.WriteLine((i == Selection ? "> " : "  ") + MenuItems[i].Label + (Children.ContainsKey(MenuItems[i]) ? " >" : ""));
        }
    }

    public class UIMenuItem
    {
        public UIMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
        internal virtual string Label => Text;
    }

    public class UIMenuCheckboxItem : UIMenuItem
    {
        public UIMenuCheckboxItem(string text, bool check) : base(text)
        {
            Checked = check;
        }

        public bool Checked { get; set; }
        internal override string Label => $"[{(Checked ? "x" : " ")}] {Text}";
    }

    public class UIMenuListItem : UIMenuItem
    {
        internal readonly List<object> Items;

        public UIMenuListItem(string text, List<dynamic> items, int index) : base(text)
        {
            Items = items;
            Index = index;
        }

        public int Index { get; set; }
        internal override string Label => $"{Text}< {Items[Index]} >";
    }

    public static class BigMessageThread
    {
        public static BigMessage MessageInstance { get; } = new BigMessage();
    }

    public class BigMessage
    {
        public void ShowSimpleShard(string title, string subtitle, int time) =>
            Console.WriteLine($"{title}: {subtitle} ({time} ms)");
    }
}
