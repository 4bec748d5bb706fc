/*
 * A lobby chat window that answers typed messages with canned random replies. Characters arrive
 * through the TextInput.OnInput event: the constructor subscribes to it, and Close and OnSceneEnd
 * unsubscribe. onInput edits the pending userInput string. On Enter it sends both the user's line
 * and a reply from GetResponse into chatHistory. WrapLine first splits every stored message into
 * lines of at most MaxCharsPerLine characters. InnerRender then draws the newest history lines
 * that fit, followed by the wrapped pending input, with DrawColoredLine colouring the speaker
 * prefixes.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    public class BerryChat : LobbyApp {
        public BerryChat(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
            WindowTitle = "Berry Chat";
            WindowIcon = Framework.GetTexture("icons/berryChat", true);
            MinimumSize = new(240, 140);
            // Because the handler is attached here, Close and OnSceneEnd must detach it again;
            // otherwise the event would keep delivering characters to a window that has gone away.
            TextInput.OnInput += onInput;
        }

        public override void Close() {
            TextInput.OnInput -= onInput;
            base.Close();
        }

        public override void OnSceneEnd() {
            // Detaches the input handler when the scene ends, so characters typed in a later scene
            // are no longer routed to this window.
            TextInput.OnInput -= onInput;
        }
        /// <summary>
        /// Width limit that WrapLine applies both to stored history and to the pending input line.
        /// </summary>
        private const int MaxCharsPerLine = 60;
        /// <summary>
        /// A 64-pixel-wide strip along the left edge of the inner area, spanning its full height.
        /// </summary>
        public Rectangle SidebarDimensions => new Rectangle(InnerDimensions.X, InnerDimensions.Y, 64, InnerDimensions.Height);

        /// <summary>
        /// Text typed but not yet sent; onInput edits it one character at a time, and InnerRender
        /// shows it as the last rows.
        /// </summary>
        private string userInput = "";
        /// <summary>
        /// Already-wrapped display lines, oldest first; entries are only appended, so the list
        /// grows for the life of the window.
        /// </summary>
        private List<string> chatHistory = [];


        /// <summary>
        /// Keystrokes are ignored unless this window is both selected and open, so typing aimed at
        /// other lobby windows does not reach the chat.
        /// </summary>
        private void onInput(char c) {
            if (!Selected || !appOpened) return;
            switch ((int)c) {
                // Backspace (8) and delete (127) both remove the last character; on empty input
                // they do nothing.
                case 8:
                case 127:
                    if (userInput.Length > 0) userInput = userInput.Remove(userInput.Length - 1);
                    break;
                // Enter (13) sends only if the input has something other than whitespace; it
                // appends the user line and the reply as a pair, then clears the input.
                case 13:
                    if (!string.IsNullOrWhiteSpace(userInput)) {
                        if (PointsModule.SaveData.Settings_Sounds) Audio.Play("event:/game/general/assist_nonsolid_out");
                        AddWrappedLines("You: " + userInput);
                        AddWrappedLines("Stranger: " + GetResponse(userInput));
                        userInput = "";
                    }
                    break;
                // Code 22 is the Ctrl+V character, so the clipboard text is appended here with its
                // tabs stripped.
                case 22:
                    userInput += TextInput.GetClipboardText().Replace("\t", "");
                    break;
                // Every other character is appended unchanged.
                default:
                    userInput += c;
                    break;
            }
        }

        /// <summary>
        /// Picks a reply by keyword matching on a lowercased copy of the input. A first pass tests
        /// whole tokens in order, running the checks top to bottom for each token, so the earliest
        /// matching token decides. The substring checks below run only if no token matched, again
        /// in order, ending in a generic fallback. Example: "hi, how are you" splits into
        /// hi/how/are/you and returns a greeting, because the token pass finds "hi" before the "how
        /// are you" phrase check is reached.
        /// </summary>
        private string GetResponse(string input) {
            input = input.ToLowerInvariant();

            // Splitting on punctuation as well as spaces lets "hello!" or "why?" still match as
            // the bare words.
            string[] tokens = input.Split(new[] { ' ', '.', ',', '!', '?', ';', ':', '-', '_', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var token in tokens) {
                if (token == "hi" || token == "hello")
                    return RandomAnswer(
                    "hi!",
                    "hi hi :3",
                    "hello",
                    "oh hey there :)",
                    "yo!"
                    );

                if (token == "why" || token == "when")
                    return RandomAnswer(
                    "idk",
                    "This message has been deleted.",
                    "no clue, my head hurts today"
                    );

                if (token == "help")
                    return RandomAnswer(
                    "what's going on?",
                    "???",
                    "what do you need help with?",
                    "did you break something again?"
                    );

                if (token == "internet")
                    return RandomAnswer(
                    "you shouldnt have internet on your system what",
                    "thats true why are we able to talk if you dont have internet?"
                    );

                if (token == "bye" || token == "goodbye" || token == "cya")
                    return RandomAnswer(
                    "come back soon we need to talk more",
                    "byeee",
                    "cya!",
                    "take care"
                    );

                if (token == "comox")
                    return RandomAnswer(
                    "f*** that company",
                    "so tired of it",
                    "let's not talk about that, please",
                    "This message has been deleted."
                    );

                if (token == "points")
                    return RandomAnswer(
                    "you should get more of those",
                    "oh yeah points... the glitched currency that spawns random files..",
                    "points are cursed"
                    );

                if (token == "logs")
                    return RandomAnswer(
                    "what do those logs say?",
                    "im interested in knowing more about those",
                    "wow, can you send them to me?"
                    );

                if (token == "celeste")
                    return RandomAnswer(
                    "a friend became too obsessed with that mountain.",
                    "I dont think i wanna talk more about that",
                    "i think that Celeste might be in danger"
                    );

                // Unlike the other token checks, this one also tests the whole input for the
                // phrase, so "thank you" matches on the very first token even though no token
                // equals "thanks".
                if (token == "thanks" || input.Contains("thank you"))
                    return RandomAnswer(
                    "you're welcome!",
                    "Np",
                    ":3",
                    "glad that was useful"
                    );
            }

            // From here on matching is by substring, so phrases can span several tokens or sit
            // inside longer words.
            if (input.Contains("sup") || input.Contains("what's up") || input.Contains("whats up"))
                return RandomAnswer(
                    "not much, just hanging around here.",
                    "same old, same old.",
                    "tired, but alive lol",
                    "fixing some code probably.",
                    "you?"
                );

            if (input.Contains("how are you"))
                return RandomAnswer(
                    "i've been working on a new software for too long, but thanks for asking. hbu?",
                    "i'm fine, but i feel like i'm... trapped in my past",
                    "meh, could be better"
                );

            // Needs both the system name and one of the three adjectives; the name alone falls
            // through to the later checks.
            if (input.Contains("berryos")) {
                if (input.Contains("glitched") || input.Contains("bugged") || input.Contains("weird")) {
                    return RandomAnswer(
                    "be careful to not become too obsessed with your computer",
                    "that sounds worrying. i know that system has some paranormal powers",
                    "wow, please dont click on any suspicious files"
                    );
                }
            }

            if (input.Contains("im sorry") || input.Contains("i'm sorry"))
                return RandomAnswer(
                    "it's ok.",
                    "well, it is how it is.",
                    "thanks"
                );

            if (input.Contains("theo"))
                return RandomAnswer(
                    "I miss his posts",
                    "you mean theounderstars?"
                );
            if (input.Contains("who are you") || input.Contains("who am i talking with"))
                return RandomAnswer(
                    "i'm just an ex worker from Comox",
                    "i cant say, or they will hijack my messages",
                    "uhmmm..",
                    "well...",
                    "my name starts with K and ends with ji, cant say more"
                );

            if (input.Contains("update"))
                return RandomAnswer(
                    "be careful with those updates",
                    "update? oh no not again!",
                    "the only good thing about berryos updates is the random junk that can appear"
                );

            if (input.Contains("tell me a secret"))
                return RandomAnswer(
                    "there is a hidden minigame that you can play by editing FileSystem.xml",
                    "This message has been deleted.",
                    "did you try opening Defrag.exe already?"
                );

            if (input.Contains("im bored") || input.Contains("i'm bored") || input.Contains("i am bored"))
                return RandomAnswer(
                    "you can always open berrypaint and draw a cat :3",
                    "go play some games, get rich or something"
                );

            if (input.Contains("meow") || input.Contains("nya"))
                return RandomAnswer(
                    "meow!",
                    "meow",
                    "nya",
                    "nya nya",
                    "nyaaa~",
                    "meow :3",
                    "n-nyaa~\nuwu"
                );
            if (input.Contains("do you want to"))
                return RandomAnswer(
                    "yes!!",
                    "maybe if you insist.. uwu",
                    "uhm, not today"
                );

            // Reached only when none of the checks above matched.
            return RandomAnswer(
                    "what?",
                    "idk"
                    );
        }
        /// <summary>
        /// One generator shared by all chat windows and created once, rather than a new one per
        /// call.
        /// </summary>
        private static readonly Random rng = new();

        /// <summary>
        /// Returns one of the given strings with equal chance; Next(n) yields 0 to n-1, so the
        /// index always stays inside a non-empty argument list.
        /// </summary>
        private string RandomAnswer(params string[] options) {
            int index = rng.Next(options.Length);
            return options[index];
        }

        /// <summary>
        /// Wraps the message before storing it, so chatHistory holds display lines and a long
        /// message takes up several entries.
        /// </summary>
        private void AddWrappedLines(string fullMessage) {
            var lines = WrapLine(fullMessage, MaxCharsPerLine);
            chatHistory.AddRange(lines);
        }

        // Wraps a single logical message into multiple display lines
        private List<string> WrapLine(string text, int maxChars) {
            // Greedy word wrap: words join the current line while they fit, and a word that does
            // not fit starts a new line.
            var lines = new List<string>();
            // Splits on single spaces only, so a newline inside a word stays part of that word.
            var words = text.Split(' ');
            string currentLine = "";

            foreach (var word in words) {
                // If single word is longer than limit, split it forcibly
                if (word.Length > maxChars) {
                    if (!string.IsNullOrEmpty(currentLine)) {
                        lines.Add(currentLine);
                        currentLine = "";
                    }

                    // Chops an oversized word into maxChars pieces, each on its own line; for
                    // example, a 130-character word with maxChars 60 becomes lines of 60, 60 and
                    // 10.
                    for (int i = 0; i < word.Length; i += maxChars) {
                        int length = Math.Min(maxChars, word.Length - i);
                        lines.Add(word.Substring(i, length));
                    }
                    continue;
                }

                // The +1 counts the joining space, so a word fits only if the line, one space and
                // the word together stay within maxChars.
                if (currentLine.Length + word.Length + 1 <= maxChars) {
                    if (currentLine.Length > 0) currentLine += " ";
                    currentLine += word;
                } else {
                    lines.Add(currentLine);
                    currentLine = word;
                }
            }

            // Flushes the last partial line but drops an empty or whitespace-only remainder, so
            // empty text yields an empty list.
            if (!string.IsNullOrWhiteSpace(currentLine))
                lines.Add(currentLine);

            return lines;
        }

        public override void InnerRender(Rectangle innerDimensions) {
            Draw.Rect(innerDimensions, Framework.Color98.Green);

            int lineHeight = Framework.Font1.FontCharacterHeight;
            int padding = 8;
            // Counts the rows that fit inside 8 pixels of padding at top and bottom, with 2 pixels
            // between rows, then reserves one row for the input line. Example: a 140-pixel-high
            // area with a 10-pixel font gives (140 - 16) / 12 = 10 rows, leaving 9 for history.
            int maxLines = (innerDimensions.Height - padding * 2) / (lineHeight + 2);
            maxLines--;

            // Starts far enough from the end to show only the last maxLines entries, so older
            // lines scroll off the top; clamped to 0 while the history is still short.
            int startLine = chatHistory.Count - maxLines;
            if (startLine < 0) startLine = 0;

            int y = innerDimensions.Y + padding;

            for (int i = startLine; i < chatHistory.Count; i++) {
                var line = chatHistory[i];
                DrawColoredLine(line, innerDimensions.X + padding, y, innerDimensions, false);
                y += lineHeight + 2;
            }

            // Draw wrapped input line
            var inputLines = WrapLine("You: " + userInput, MaxCharsPerLine);
            // The input is wrapped with the same prefix and limit as sent messages, so it keeps
            // its layout once sent; only its first line carries the "You:" header.
            foreach (var line in inputLines) {
                DrawColoredLine(line, innerDimensions.X + padding, y, innerDimensions, true);
                y += lineHeight + 2;
            }

            base.InnerRender(innerDimensions);
        }

        /// <summary>
        /// Draws a line as a coloured speaker header plus its text: "You:" in red and "Stranger:"
        /// in blue, with the text placed after the header's measured width plus 4 pixels. Lines
        /// without a prefix, such as continuation lines from wrapping, are drawn whole in the text
        /// colour.
        /// </summary>
        private void DrawColoredLine(string line, int x, int y, Rectangle bounds, bool isUserInput = false) {
            // Pending input is drawn dark grey and sent messages black, which sets unsent text
            // apart.
            Color textColor = isUserInput ? Framework.Color98.DarkGray : Framework.Color98.Black;

            if (line.StartsWith("You:")) {
                Color color = Framework.Color98.Red;
                Framework.Font1.Draw("You:", new Point(x, y), color, bounds);
                int headerWidth = Framework.Font1.MeasureWidth("You:");
                // TrimStart removes the space after the colon, since the 4-pixel gap already
                // separates header from text.
                string rest = line.Substring("You:".Length).TrimStart();
                Framework.Font1.Draw(rest, new Point(x + headerWidth + 4, y), textColor, bounds);
            } else if (line.StartsWith("Stranger:")) {
                Color color = Framework.Color98.Blue;
                Framework.Font1.Draw("Stranger:", new Point(x, y), color, bounds);
                int headerWidth = Framework.Font1.MeasureWidth("Stranger:");
                string rest = line.Substring("Stranger:".Length).TrimStart();
                Framework.Font1.Draw(rest, new Point(x + headerWidth + 4, y), textColor, bounds);
            } else {
                Framework.Font1.Draw(line, new Point(x, y), textColor, bounds);
            }
        }
    }
}
