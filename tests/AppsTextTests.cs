/*
 * Drives BerryOS's text apps inside Host.Run, and each test starts BerryOS before it opens
 * anything. Open runs the action of an icon built from a FileSystem.xml node, or from a node made
 * on the spot, and steps a frame. It then takes the last entry of lobby.Apps as the app that
 * opened, and later windows such as an InfoMessage or a note are read the same way. Input arrives
 * as Host clicks at BerryOS screen points, Host key presses and characters fed to TextInput. The
 * apps' private state is read through Host.Field by field name, so renaming such a field breaks
 * these tests only when they run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CrossoverCollab.Tests;

// BerryOS's text apps (Explorer and its notes, Notepad and mail, Calculator, Berry Chat), opened from FileSystem.xml on
// the lobby computer and driven by mouse, keys and typed characters.
public class AppsTextTests
{
    // Runs the action of a FileSystem.xml node as the desktop does, and returns the app it opened.
    private static T Open<T>(Lobby lobby, string xpath) where T : LobbyApp => Open<T>(lobby, Framework.FileSystem.Fs.SelectSingleNode(xpath));

    /// <summary>
    /// The icon's action is called directly instead of double-clicking, and one frame is stepped
    /// before the top app is checked. If the action put up something else, such as an error
    /// InfoMessage, Assert.IsType fails here.
    /// </summary>
    private static T Open<T>(Lobby lobby, XmlNode node) where T : LobbyApp
    {
        ReadFileSystemIcons.CreateIcon(node, lobby).Value.Action();
        Host.Step();
        return Assert.IsType<T>(lobby.Apps.Last());
    }

    /// <summary>
    /// Clicks the centre of the component's absolute rectangle, so it hits the button wherever its
    /// window sits on the BerryOS screen.
    /// </summary>
    private static void Click(LobbyApp.AppComponent button) => Host.ClickOnBerryOS(button.AbsoluteDimensions.Center);

    /// <summary>
    /// Flattens the rows of the upper menu bar; Single fails when no button, or more than one, has
    /// that text.
    /// </summary>
    private static LobbyApp.Button MenuButton(LobbyApp app, string text) =>
        app.UpperMenuBar.SelectMany(row => row).OfType<LobbyApp.Button>().Single(b => b.Text == text);

    /// <summary>
    /// Each character goes through TextInput.ReceiveChar as if typed, control characters included:
    /// "\r" ends a line or submits, and "\b" deletes one character. A single frame then lets the
    /// app take them all.
    /// </summary>
    private static void Type(string text)
    {
        foreach (char c in text) TextInput.ReceiveChar(c);
        Host.Step();
    }

    /// <summary>
    /// Reads a private field by name: icons is the current folder's listing and currentPath is the
    /// path it shows.
    /// </summary>
    private static List<Explorer.ExplorerIcon> Icons(Explorer e) => Host.Field<List<Explorer.ExplorerIcon>>(e, "icons");

    private static string Path(Explorer e) => Host.Field<string>(e, "currentPath");

    // Double-clicks an explorer icon by its name: the first click selects it, the second opens it.
    private static void OpenIcon(Explorer e, string name)
    {
        // Single fails if the name is missing or repeated; both clicks land on the centre of the
        // icon's selection hitbox.
        Point at = Icons(e).Single(i => i.Name == name).GetIconSelectionHitbox().Center;
        Host.ClickOnBerryOS(at);
        Host.ClickOnBerryOS(at);
    }

    // A pixel of the BerryOS screen as last drawn.
    private static Color Pixel(Lobby lobby, Point at) => Host.Pixels(Host.BerryOSScreen(lobby), new(at.X, at.Y, 1, 1))[0];

    // The top app, a note of that (internal) kind.
    private static Notepad Note(Lobby lobby, string kind)
    {
        // The kind is compared by type name, and the cast afterwards fails unless that kind is a
        // Notepad.
        Assert.Equal(kind, lobby.Apps.Last().GetType().Name);
        return (Notepad)lobby.Apps.Last();
    }

    /// <summary>
    /// Closes whatever is on top, such as an InfoMessage, by clicking its close button.
    /// </summary>
    private static void CloseTop(Lobby lobby) => Click(lobby.Apps.Last().CloseButton);

    [Fact]
    public void ExplorerWalksTheDisksByMouseAndKeys() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        Explorer e = Open<Explorer>(lobby, "//Desktop/MyMountain");
        List<LobbyApp.Button> buttons = Host.Field<List<LobbyApp.Button>>(e, "buttons"); // Disk, Info, View, Back, Forward, Up
        Assert.Equal("MyMountain", Path(e));
        Assert.Equal(["C:/", "D:/"], Icons(e).Select(i => i.Name));
        OpenIcon(e, "C:/");
        OpenIcon(e, "Users");
        Assert.Equal("C:\\Users\\", Path(e));
        // Up takes C:\Users\ to C:\, Back returns to C:\Users\ and Forward goes to C:\ again, so
        // the history keeps both directions.
        Click(buttons[5]);
        Assert.Equal("C:\\", Path(e));
        Click(buttons[3]);
        Assert.Equal("C:\\Users\\", Path(e));
        Click(buttons[4]);
        Assert.Equal("C:\\", Path(e));
        Host.Press(Keys.C); // Jump: up
        Assert.Equal("MyMountain", Path(e));
        Host.Press(Keys.Right);
        Host.Press(Keys.C); // confirm, and not up again
        Assert.Equal("C:\\", Path(e));
        // C goes up to MyMountain, and the two Rights leave D:/ selected, which Enter opens.
        Host.Press(Keys.C);
        Host.Press(Keys.Right);
        Host.Press(Keys.Right);
        Host.Press(Keys.Enter);
        Assert.Equal("D:\\", Path(e));
        Click(buttons[0]);
        Assert.Equal("C:\\", Path(e));
        // View halves the spacing between neighbouring icons, so a gap of 40 pixels between the
        // first two would become 20.
        int wide = Icons(e)[1].Position.X - Icons(e)[0].Position.X;
        Click(buttons[2]);
        Assert.Equal(wide / 2, Icons(e)[1].Position.X - Icons(e)[0].Position.X);
        Click(buttons[1]);
        Assert.Equal(Dialog.Clean("CC_Lobby_Intro_Explorer_Info"), Assert.IsType<InfoMessage>(lobby.Apps.Last()).message);
    });

    [Fact]
    public void ExplorerOpensDiskDsLocksByTheFlagsItsNotesGrantOnce() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        Explorer e = Open<Explorer>(lobby, "//Desktop/MyMountain");
        OpenIcon(e, "D:/");
        LobbyApp.Button up = Host.Field<List<LobbyApp.Button>>(e, "buttons")[5];
        OpenIcon(e, "Ruby_Door");
        // Ruby_Door needs a flag that is not yet held, so the requirement error opens instead of
        // the folder.
        Assert.Equal(Dialog.Clean("CC_Lobby_Intro_Error_Requirement"), Assert.IsType<InfoMessage>(lobby.Apps.Last()).message);
        CloseTop(lobby);
        OpenIcon(e, "Cave");
        // Strange_Wall is listed but hidden until the torch is taken; it is checked again only
        // after leaving Cave and entering it anew.
        Assert.False(Icons(e).Single(i => i.Name == "Strange_Wall").Show);
        OpenIcon(e, "Torch");
        Assert.StartsWith("You pick up a torch.", Note(lobby, "DTorch").Text);
        CloseTop(lobby);
        OpenIcon(e, "Torch");
        Assert.Equal("You already have this", Note(lobby, "DTorch").Text);
        CloseTop(lobby);
        Click(up);
        OpenIcon(e, "Cave");
        Assert.True(Icons(e).Single(i => i.Name == "Strange_Wall").Show);
        OpenIcon(e, "Vines");
        OpenIcon(e, "Ruby_Key");
        Assert.Equal("Key - Ruby", Note(lobby, "DKey").WindowTitle);
        CloseTop(lobby);
        Click(up);
        Click(up);
        OpenIcon(e, "Ruby_Door");
        OpenIcon(e, "Temple_Gate");
        Assert.IsType<InfoMessage>(lobby.Apps.Last());
        CloseTop(lobby);
        OpenIcon(e, "Library");
        OpenIcon(e, "Tome");
        Note(lobby, "Tome");
        CloseTop(lobby);
        Click(up);
        OpenIcon(e, "Temple_Gate");
        OpenIcon(e, "Enlightenment");
        Assert.StartsWith("You made it", Note(lobby, "Enlightenment").Text);
        // Order() sorts the flags, so the check ignores the order in which the notes granted them;
        // each flag appears once even though the torch note was opened twice.
        Assert.Equal(["Ruby", "Tome", "Torch"], PointsModule.SaveData.Flags.Order()); // Enlightenment grants none
    });

    [Fact]
    public void NotepadTypesSavesAndSwitchesTheme() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        Notepad note = Open<Notepad>(lobby, "//BerryOS/notepad.exe");
        Assert.Equal("notepad.exe - Notepad", note.WindowTitle);
        TextInput.SetClipboardText("\tberry");
        Type("Hi\rthere\b");
        // Ctrl+V is held for one frame and then released for another, so the paste happens once.
        // With "Hi\rthere\b" typed and "\tberry" on the clipboard, the carriage return became a
        // newline and Backspace took the final e. The tab was not inserted, which gives
        // "Hi\ntherberry".
        Host.Keys(Keys.LeftControl, Keys.V);
        Host.Step();
        Host.Keys();
        Host.Step();
        Assert.Equal("Hi\ntherberry", note.Text);
        string folder = System.IO.Path.GetFullPath("CrossoverCollab"); // the code writes relative to the game's folder
        // The files already present are listed so the new note is found by difference; Single
        // fails unless exactly one file appeared.
        string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        Click(MenuButton(note, "Save"));
        string saved = Assert.Single(Directory.GetFiles(folder).Except(before));
        try
        {
            Assert.Matches(@"note_\d{4}-\d\d-\d\d_.+\.txt$", saved);
            Assert.Equal("Hi\ntherberry", File.ReadAllText(saved));
            Assert.EndsWith(System.IO.Path.GetFileName(saved), Assert.IsType<InfoMessage>(lobby.Apps.Last()).message);
        }
        finally
        {
            // The note is deleted even when an assertion fails, and the folder is removed only
            // when nothing else is left in it.
            File.Delete(saved);
            if (!Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
        }
        // The save message is closed first so the sampled pixel lies on the note itself.
        CloseTop(lobby);
        Point blank = note.InnerDimensions.Center;
        Assert.Equal(Framework.Color98.White, Pixel(lobby, blank));
        Click(MenuButton(note, "Theme"));
        Assert.Equal(Framework.Color98.Black, Pixel(lobby, blank));
        Click(MenuButton(note, "About"));
        Assert.StartsWith("In order to write an empty file", Assert.IsType<InfoMessage>(lobby.Apps.Last()).message);
    });

    [Fact]
    public void NotesComeFromModAssetsAndMailFromTheInbox() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        // version.txt must show the mod's everest.yaml with its outer whitespace trimmed and its
        // tabs removed.
        string yaml = File.ReadAllText(System.IO.Path.Combine(Host.ModRoot, "everest.yaml")).Trim().Replace("\t", "");
        Assert.Equal(yaml, Open<Notepad>(lobby, "//BerryOS/version.txt").Text);
        // A node made on the spot points Notepad at a path that does not exist, which yields the
        // placeholder text.
        XmlElement gone = new XmlDocument().CreateElement("gone.txt");
        gone.SetAttribute("open", "notepad");
        gone.SetAttribute("notepadPath", "Nowhere/gone.txt");
        Assert.Equal("[File not found]", Open<Notepad>(lobby, gone).Text);
        Explorer inbox = Open<Explorer>(lobby, "//Desktop/Inbox");
        Assert.Equal(["Welcome"], Icons(inbox).Select(i => i.Name)); // the other mails wait for their flags
        OpenIcon(inbox, "Welcome");
        Notepad mail = Assert.IsType<Notepad>(lobby.Apps.Last());
        Assert.Equal("Welcome - Mail", mail.WindowTitle);
        Assert.StartsWith("Welcome to BerryOS!\n", mail.Text);
        // Mail opens in a Notepad whose page is cyan, unlike the white page of a plain note.
        Assert.Equal(Framework.Color98.Cyan, Pixel(lobby, mail.InnerDimensions.Center));
    });

    [Fact]
    public void CalculatorTakesButtonsAndKeysAndCarriesItsResultWhateverTheLanguage() => Host.Run(() =>
    {
        CultureInfo language = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma must not reach the next expression
        try
        {
            Lobby lobby = Host.StartBerryOS();
            SimpleCalculator calc = Open<SimpleCalculator>(lobby, "//Desktop/Calculator");
            List<LobbyApp.Button> buttons = Host.Field<List<LobbyApp.Button>>(calc, "buttons");
            // The buttons 1, 2, +, 3 and = give 12 + 3 = 15.
            foreach (string key in new[] { "1", "2", "+", "3", "=" }) Click(buttons.Single(b => b.Text == key));
            Assert.Equal("15", Host.Field<string>(calc, "lastResult"));
            // "/2=" divides the carried 15 into 7.5, and "+1" with Enter continues to 8.5, which
            // shows that the 7.5 was carried on under de-DE.
            Type("/2=+1\r");
            Assert.Equal("8.5", Host.Field<string>(calc, "lastResult"));
            // After C clears, "5/=" is incomplete: errorMessage is set and lastResult is emptied,
            // so nothing carries over.
            Click(buttons.Single(b => b.Text == "C"));
            Type("5/=");
            Assert.Equal("Error!", Host.Field<string>(calc, "errorMessage"));
            Assert.Equal("", Host.Field<string>(calc, "lastResult"));
        }
        finally { CultureInfo.CurrentCulture = language; }
    });

    [Fact]
    public void BerryChatAnswersByKeywordAndWrapsLongLines() => Host.Run(() =>
    {
        PointsModule.SaveData.AddFlag("points50");
        Lobby lobby = Host.StartBerryOS();
        BerryChat chat = Open<BerryChat>(lobby, "//Desktop/BerryChat");
        List<string> history = Host.Field<List<string>>(chat, "chatHistory");
        Type("hello there \u010D\u0108\r"); // č and Ĉ: their low bytes are Enter and Backspace
        Assert.Equal("You: hello there \u010D\u0108", history[0]);
        // The reply is picked from several greetings, so any one of them passes.
        Assert.Contains(history[1], new[] { "Stranger: hi!", "Stranger: hi hi :3", "Stranger: hello", "Stranger: oh hey there :)", "Stranger: yo!" });
        // Twelve "strawberry" joined by spaces make 131 characters, or 136 with "You: ". At 60
        // characters per line that needs at least three lines, and joining them back with single
        // spaces shows every break fell on a space.
        string said = string.Join(" ", Enumerable.Repeat("strawberry", 12));
        Type(said + "\r");
        // The first two entries are the greeting exchange and the last is the stranger's reply,
        // which leaves only the wrapped lines.
        List<string> lines = history.Skip(2).SkipLast(1).ToList();
        Assert.Equal(3, lines.Count);
        Assert.All(lines, line => Assert.InRange(line.Length, 1, 60));
        Assert.Equal("You: " + said, string.Join(" ", lines));
    });
}
