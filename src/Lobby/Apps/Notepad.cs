/*
 * Shows a text document inside a lobby window and lets the user edit it. The text is loaded once
 * from an XML node, either from a mod asset named by its notepadPath attribute or from the node's
 * own inner text. After that, characters from the shared TextInput event are appended to Text. The
 * TextHeight and GetMaxLineWidth values both derive from Text and set the sizes of the two scroll
 * bars, so every edit updates both. InnerRender draws only the lines that fall inside the current
 * vertical scroll window. The Save button writes Text to a timestamped file.
 */
using System;
using System.IO;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.CrossoverCollab.Lobby;
using static Celeste.Mod.CrossoverCollab.Lobby.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    public class Notepad : LobbyApp
    {
        /// <summary>
        /// Adds two line heights of empty space so the last line can scroll up clear of the bottom
        /// edge.
        /// </summary>
        public static readonly int ExtraBottomScrollAmount = Framework.Font1.FontCharacterHeight * 2;

        /// <summary>
        /// Counts lines by '\n', so empty text still counts as one line; for example "a\nb" gives 2
        /// lines, times the character height, plus the 2-line margin.
        /// </summary>
        public int TextHeight => Text.Split('\n').Length * Framework.Font1.FontCharacterHeight + ExtraBottomScrollAmount;

        public string Text = "";

        private ScrollBar verticalScrollBar, horizontalScrollBar;

        private bool isMail;

        private bool darkTheme;

        public Notepad(Lobby lobby, System.Xml.XmlNode? file = null, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
        {
            // TextInput's event is static, so the handler must be removed in Close or OnSceneEnd,
            // or it keeps this instance reachable and receiving input.
            TextInput.OnInput += onInput;

            // Mail mode is on only when the attribute's value is exactly "true".
            if (file?.Attributes?["mail"] is not null && file.Attributes["mail"].Value == "true")
            {
                isMail = true;
            }
            if (file?.Attributes?["notepadPath"] is not null)
            {
                string path = file.Attributes["notepadPath"].Value;

                try
                {
                    // First, try to find the file as a ModAsset (for mod-provided files)
                    if (Everest.Content.TryGet(path, out var modAsset))
                    {
                        // Rewinds so reading starts at the beginning of the asset stream, wherever
                        // it was left.
                        modAsset.Stream.Position = 0L;

                        // Read content from the stream, detecting the encoding
                        using var reader = new StreamReader(modAsset.Stream, null, true, -1, leaveOpen: true);
                        // A null encoding with detection on lets byte order marks pick the
                        // encoding, and leaveOpen keeps the asset's stream undisposed. The text is
                        // trimmed and every tab is removed.
                        string fileContent = reader.ReadToEnd()?.Trim().Replace("\t", "") ?? "";
                        Text = fileContent;
                    }
                    else
                    {
                        Logger.Log(LogLevel.Verbose, "CrossoverCollab", $"[Notepad] File not found at path: {path}");

                        // A missing asset shows a placeholder instead of failing construction, and
                        // the same applies to read errors below.
                        Text = "[File not found]";
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Verbose, "CrossoverCollab", $"[Notepad] Error reading file at {path}: {e}");

                    Text = "[Error loading file]";
                }
            }
            else
            {
                // With no path, the node's inner text is the content; a null node gives empty
                // text.
                Text = file?.InnerText?.Trim().Replace("\t", "") ?? "";
            }
            if (isMail)
            {
                // The element name becomes the title, or "Untitled" when no node is given.
                WindowTitle = string.Format("{0} - Mail", file?.Name ?? "Untitled");

            }
            else
            {
                WindowTitle = string.Format("{0} - Notepad", file?.Name ?? "Untitled");
            }
            MinimumSize = new Point(100, 100);
            WindowIcon = Framework.GetTexture(isMail ? "icons/mail" : "icons/notepad");
            // Both bars are sized from the text as loaded; the horizontal one takes the widest
            // line width in the same size parameter.
            verticalScrollBar = new ScrollBar(this, TextHeight, horizontal: false);
            horizontalScrollBar = new ScrollBar(this, GetMaxLineWidth(), horizontal: true);
            // The indexes used below follow this name order: 0 Save, 1 Theme, 2 About.
            Button[] upperMenuButtonRow = CreateButtonRow("Save", "Theme", "About");

            upperMenuButtonRow[0].OnPressed += () =>
            {
                try
                {
                    // create filename from date and time
                    string safeTimestamp = string.Format("{0:yyyy-MM-dd}_{1}", DateTime.Now, DateTime.Now.ToString("T").Replace(':', '.'));
                    // Splitting on invalid file name characters and joining again drops any that
                    // remain.
                    safeTimestamp = string.Join("", safeTimestamp.Split(Path.GetInvalidFileNameChars()));

                    // Define the directory
                    string directory = "CrossoverCollab";
                    // Build the full file path
                    string fileName = $"note_{safeTimestamp}.txt";
                    // A relative path, so the folder is created under the process's current
                    // working directory.
                    string filePath = Path.Combine(directory, fileName);

                    Directory.CreateDirectory(directory);
                    File.WriteAllText(filePath, Text);
                    if (PointsModule.SaveData.Settings_Sounds) Audio.Play("event:/ui/main/savefile_rename_start");
                    // The confirmation window is added only while the lobby has at most 7 apps;
                    // otherwise the save is silent.
                    if (lobby.Apps.Count <= 7)
                    {
                        // Substring(16) strips "CrossoverCollab" (15 characters) plus the path
                        // separator, leaving only the file name.
                        lobby.Apps.Add(new InfoMessage(lobby, msg: $"Document saved to:\\nCeleste/CrossoverCollab/\\n{filePath.Substring(16)}", title: "Notepad"));
                        lobby.SelectNewApp();
                    }

                }
                catch (Exception err)
                {
                    Logger.Warn("CrossoverCollab", $"[Notepad] Error saving note: {err}");
                    if (lobby.Apps.Count <= 7)
                    {
                        lobby.Apps.Add(new InfoMessage(lobby, msgType: InfoMessage.MessageType.Error, msg: "Failed to save note. Check log.txt for details.", title: "Notepad"));
                        lobby.SelectNewApp();
                    }
                }
            };

            upperMenuButtonRow[1].OnPressed += () =>
            {
                // Only read by InnerRender, so the change shows on the next frame.
                darkTheme = !darkTheme;
            };

            upperMenuButtonRow[2].OnPressed += () =>
            {
                if (lobby.Apps.Count <= 7)
                {
                    lobby.Apps.Add(new InfoMessage(lobby, msg: "In order to write an empty file,\\nopen notepad.exe in C:\\BerryOS\\.\\nClipboard pasting is supported.\\nClick on Save to save your note\\nto an external disk.", title: "Notepad"));
                    lobby.SelectNewApp();
                }
            };

            UpperMenuBar = new AppComponent[][] { upperMenuButtonRow };
        }

        public override void Close()
        {
            TextInput.OnInput -= onInput;
            base.Close();
        }

        public override void OnSceneEnd()
        {
            TextInput.OnInput -= onInput;
        }

        private void onInput(char c)
        {
            // Every open notepad gets each character, so only the selected, opened one acts on it.
            if (!Selected || !appOpened)
                return;

            switch (c)
            {
                case (char)8:
                case (char)127: // Backspace key
                    // Backspace on empty text does nothing.
                    if (Text.Length > 0)
                        Text = Text.Remove(Text.Length - 1); // Remove the last character
                    break;
                case (char)13: // Enter key
                    Text += '\n';
                    break;
                case (char)22: // Paste from clipboard
                    // Pasted text loses its tabs, matching how loaded text is cleaned.
                    Text += TextInput.GetClipboardText().Replace("\t", "");
                    break;
                default:
                    Text += c;
                    break;
            }
            // Refreshes both scroll extents after every edit so the bars match the new text.
            verticalScrollBar.contentHeight = TextHeight;
            horizontalScrollBar.contentHeight = GetMaxLineWidth();
        }

        public override void InnerRender(Rectangle innerDimensions)
        {
            Monocle.Draw.Rect(innerDimensions, isMail ? (!darkTheme ? Framework.Color98.Cyan : Framework.Color98.DarkCyan) : (!darkTheme ? Framework.Color98.White : Framework.Color98.Black));

            // Leaves a 16-pixel strip on the right and bottom for the scroll bars.
            Rectangle textRect = new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width - 16, innerDimensions.Height - 16);

            // Scrolling down makes scrollAmount negative; for example -35 with 10-pixel lines
            // gives 35 / 10 = 3, and Max clamps positive amounts to 0. Vertical scrolling
            // therefore moves in whole lines.
            int firstVisibleLine = Math.Max(0, -(int)Math.Floor(verticalScrollBar.scrollAmount) / Framework.Font1.FontCharacterHeight);

            // The extra line covers a partly visible row; a height of 100 with 10-pixel lines
            // draws 11 rows.
            int textLines = (textRect.Height / Framework.Font1.FontCharacterHeight) + 1;

            string[] lines = Text.Split('\n');

            // Added to x, so a negative scroll amount shifts the text left.
            int horizontalScrollAdjust = (int)Math.Floor(horizontalScrollBar.scrollAmount);

            for (int i = firstVisibleLine; i < firstVisibleLine + textLines && i < lines.Length; i++)
            {
                string line = lines[i];
                // Rows are placed relative to the first visible line, with 4 pixels of padding.
                Point point = new Point(textRect.Left + 4 + horizontalScrollAdjust, textRect.Top + 4 + (i - firstVisibleLine) * Framework.Font1.FontCharacterHeight);
                // Clipped to textRect so text does not draw over the scroll bar strips.
                Framework.Font1.Draw(line, point, !darkTheme ? Framework.Color98.Black : Framework.Color98.White, textRect);
            }


            // draw unused scrollbar corner
            Framework.DrawDitheredRect(new Rectangle(innerDimensions.Right - 16 - 2, innerDimensions.Y, 16, innerDimensions.Height - 16), Microsoft.Xna.Framework.Color.Transparent, !darkTheme ? Framework.Color98.LightGray : Framework.Color98.DarkGray);
            Framework.DrawDitheredRect(new Rectangle(innerDimensions.X, innerDimensions.Bottom - 16 - 2, innerDimensions.Width - 16, 16), Microsoft.Xna.Framework.Color.Transparent, !darkTheme ? Framework.Color98.LightGray : Framework.Color98.DarkGray);




            // Each bar gets the inner area shrunk by the other bar's 16-pixel strip.
            verticalScrollBar.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width - 16, innerDimensions.Height));
            horizontalScrollBar.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, innerDimensions.Height - 16));

            base.InnerRender(innerDimensions);
        }

        private int GetMaxLineWidth()
        {
            int width = 0;
            foreach (var line in Text.Split('\n'))
            {
                var lineWidth = Framework.Font1.MeasureWidth(line);
                if (lineWidth > width)
                {
                    width = lineWidth;
                }
            }
            // The 8 extra pixels cover the 4-pixel padding on each side of a line.
            return width + 8;
        }
    }
}
