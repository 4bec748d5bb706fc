// Stand-in for Celeste's Textbox and MiniTextbox: dialog boxes on the HUD showing a Dialog entry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Shows a dialog page by page, a character a frame; MenuConfirm reveals the rest of a page, then goes to the
/// next one; after the last page it closes. "{trigger N}" runs events[N] to its end where it stands in the text;
/// "{n}" breaks the line, "{break}" and "[portrait]" lines start a new page, other commands are skipped.</summary>
public partial class Textbox : Entity
{
    private static readonly Regex token = new(@"\{([^}]*)\}|\[[^\]]*\]|[^{\[]+");
    private readonly List<List<object>> pages = new();
    private readonly Func<IEnumerator>[] events;
    public bool Opened { get; private set; } = true;
    public string Text { get; private set; } = "";

    public Textbox(string dialog, params Func<IEnumerator>[] events)
    {
        Tag = Tags.HUD;
        this.events = events;
        List<object> page = new();
        foreach (Match match in token.Matches(Dialog.Get(dialog)))
        {
            string command = match.Groups[1].Success ? match.Groups[1].Value.Trim() : null;
            string[] words = command?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [];
            if (match.Value.StartsWith('[') || command == "break")
            {
                if (page.Count > 0) pages.Add(page);
                page = new List<object>();
            }
            else if (command == "n")
                page.Add("\n");
            else if (words.Length > 1 && words[0] == "trigger" && int.TryParse(words[1], out int index))
                page.Add(index);
            else if (command == null)
                page.Add(page.Count == 0 ? match.Value.TrimStart() : match.Value);
        }
        if (page.Count > 0) pages.Add(page);
        if (!Dialog.Has(dialog)) pages.Add([Dialog.Get(dialog)]);
        Add(new Coroutine(Run()));
    }

    /// <summary>Adds a Textbox to the current scene and waits until it closes.</summary>
    public static IEnumerator Say(string dialog, params Func<IEnumerator>[] events)
    {
        Textbox textbox = new Textbox(dialog, events);
        Engine.Scene.Add(textbox);
        while (textbox.Opened) yield return null;
    }

    private IEnumerator Run()
    {
        foreach (List<object> page in pages)
        {
            Text = "";
            bool instant = false;
            foreach (object part in page)
            {
                if (part is int index)
                {
                    if (index < events.Length) yield return events[index]();
                    continue;
                }
                foreach (char c in (string)part)
                {
                    Text += c;
                    if (!instant && Input.MenuConfirm.Pressed)
                    {
                        Input.MenuConfirm.ConsumePress();
                        instant = true;
                    }
                    if (!instant && !char.IsWhiteSpace(c)) yield return null;
                }
            }
            Text = Text.TrimEnd();
            yield return null;
            while (!Input.MenuConfirm.Pressed) yield return null;
            Input.MenuConfirm.ConsumePress();
        }
        Opened = false;
        RemoveSelf();
    }

    public override void Render()
    {
        Vector2 at = new Vector2(Engine.Width / 2f - 840f, 80f);
        Draw.Rect(at, 1680f, 260f, Color.Black * 0.85f);
        Draw.HollowRect(at, 1680f, 260f, Color.White);
        ActiveFont.Draw(Text, at + new Vector2(40f, 30f), Vector2.Zero, Vector2.One * 0.75f, Color.White);
    }
}

/// <summary>A small box with a dialog's clean text that shows for a few seconds, then removes itself.</summary>
public partial class MiniTextbox : Entity
{
    private const float ShowTime = 3f;
    public readonly string Text;
    private float timer;

    public MiniTextbox(string dialogId)
    {
        Tag = Tags.HUD;
        Text = Dialog.Clean(dialogId);
    }

    public override void Update()
    {
        base.Update();
        timer += Engine.DeltaTime;
        if (timer >= ShowTime) RemoveSelf();
    }

    public override void Render()
    {
        float alpha = Calc.ClampedMap(Math.Min(timer, ShowTime - timer), 0f, 0.25f);
        Vector2 at = new Vector2(Engine.Width / 2f - 720f, 60f);
        Draw.Rect(at, 1440f, 180f, Color.Black * 0.85f * alpha);
        ActiveFont.Draw(Text, at + new Vector2(720f, 90f), new Vector2(0.5f), Vector2.One * 0.6f, Color.White * alpha);
    }
}
