// Stand-in for Celeste's TextMenu (a HUD menu of items chosen with the menu buttons), and the main menu types that
// Everest's MainMenu.OnCreateButtons event passes (OuiMainMenu, MenuButton).
using System;
using System.Collections.Generic;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public partial class TextMenu : Entity
{
    public readonly List<Item> Items = new();
    public int Selection = -1;
    public Action OnCancel;

    public TextMenu()
    {
        Tag = Tags.HUD | Tags.PauseUpdate;
        Position = new Vector2(Engine.Width / 2f, Engine.Height / 2f);
    }

    public Item Current => Selection >= 0 && Selection < Items.Count ? Items[Selection] : null;

    public TextMenu Add(Item item)
    {
        Insert(Items.Count, item);
        return this;
    }

    /// <summary>Puts an item at index; the selected item stays selected.</summary>
    public void Insert(int index, Item item)
    {
        Item current = Current;
        Items.Insert(index, item);
        Selection = current != null ? Items.IndexOf(current) : 0;
    }

    /// <summary>Moves the selection up (-1) or down (+1), wrapping round.</summary>
    private void MoveSelection(int direction) => Selection = ((Selection + direction) % Items.Count + Items.Count) % Items.Count;

    public void Close() => RemoveSelf();

    public override void Update()
    {
        base.Update();
        if (Items.Count == 0) return;
        if (Input.MenuDown.Pressed) MoveSelection(1);
        if (Input.MenuUp.Pressed) MoveSelection(-1);
        if (Input.MenuConfirm.Pressed)
        {
            Input.MenuConfirm.ConsumePress();
            Current?.ConfirmPressed();
        }
        else if (Input.MenuCancel.Pressed && OnCancel != null)
        {
            Input.MenuCancel.ConsumePress();
            OnCancel();
        }
    }

    public override void Render()
    {
        Vector2 at = Position - new Vector2(0f, (Items.Count - 1) * ActiveFont.LineHeight / 2f);
        for (int i = 0; i < Items.Count; i++)
            Items[i].Render(at + new Vector2(0f, i * ActiveFont.LineHeight), i == Selection);
    }

    public abstract partial class Item
    {
        public virtual void ConfirmPressed() { }

        public abstract void Render(Vector2 position, bool highlighted);
    }

    public partial class Button : Item
    {
        public string Label;
        public Action OnPressed;

        public Button(string label) => Label = label;

        public override void ConfirmPressed() => OnPressed?.Invoke();

        public override void Render(Vector2 position, bool highlighted) =>
            ActiveFont.DrawOutline(Label, position, new Vector2(0.5f), Vector2.One, highlighted ? Color.Yellow : Color.White, 2f, Color.Black);
    }
}

/// <summary>A button of the main menu.</summary>
public abstract partial class MenuButton : Entity
{
}

/// <summary>Celeste's main menu screen: CreateButtons makes its button list and lets mods add to it through
/// Everest.Events.MainMenu.OnCreateButtons.</summary>
public partial class OuiMainMenu : Entity
{
    public readonly List<MenuButton> Buttons = new();

    public void CreateButtons()
    {
        Buttons.Clear();
        Everest.Events.MainMenu.CreateButtons(this, Buttons);
    }
}
