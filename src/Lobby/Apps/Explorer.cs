using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps;

public class Explorer : LobbyApp {
    public const int btnWidthTxt = 45;
    public const int btnWidthImg = 60;
    public const int btnHeight = 6 * 4; //24
    public const int barHeight = 20;
    public const int iconTop = 50;

    private List<ExplorerIcon> icons;
    private List<LobbyApp.Button> buttons;
    private ExplorerIcon iconSelected;
    private string currentPath;
    private bool isMousePressed;
    private bool prevJumpPressed;
    private bool compactView;
    private int selectedIconIndex = -1;

    public Explorer(Lobby lobby, XmlNode folder, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
        WindowTitle = "File Explorer";
        WindowIcon = Framework.GetTexture("icons/folder");
        WindowDimensions = windowDimensions ?? new Rectangle(4, 4, 340, 200);
        MinimumSize = new(340, 200); /// we can't make the window smaller than this

        /// intialize helper stack for back and forward buttons
        stack_nodes = new List<XmlNode>();

        /// icons placement, title, actions, deletion from
        icons = new List<ExplorerIcon>();

        /// if its the root then get the special filesystem root
        if(folder.Name == "MyMountain")
            currentNode = Framework.FileSystem.Fs.GetElementsByTagName("Desktop")[0].ParentNode.ParentNode.ParentNode.ParentNode; /// this is a specially constructed node
        else
            currentNode = folder;

        LoadButtons();
        // The first call puts the start folder at history index 0, so Back never goes before it.
        MoveToFolder(currentNode);

        /// we register to these events to track mouse clicks on the icons
        this.lobby.Mouse.Pressed += OnMousePressed;
        this.lobby.Mouse.Released += OnMouseReleased;
    }

    public override void Close() {
        // Removes the handlers added in the constructor so the lobby mouse stops calling into a
        // closed window.
        this.lobby.Mouse.Pressed -= OnMousePressed;
        this.lobby.Mouse.Released -= OnMouseReleased;
        base.Close();
    }

    public void HandleInput(Vector2 moveDir, bool repeating, bool confirmPressed, bool jumpPressed) {
        if (!Selected) return;

        if (moveDir != Vector2.Zero) {
            // This cell width has to match RecheckIconLocations, or the keyboard grid and the
            // drawn grid disagree.
            var iconWidth = compactView ? 30 : btnWidthImg;
            var cellsPerRow = InnerDimensions.Width / iconWidth;

            // FindIndex gives -1 when no icon is visible, which leaves nothing selected.
            if(selectedIconIndex == -1) {
                /// select the first icon
                selectedIconIndex = icons.FindIndex(i => i.Show && !i.wall);
            } else {
                /// grid math (think 2d array index flattened to 1d) this would be slightly differant for a shifting grid
                var cx = Math.Max(0, selectedIconIndex % cellsPerRow + (int)moveDir.X);
                var cy = Math.Max(0, selectedIconIndex / cellsPerRow + (int)moveDir.Y);
                var index = cy * cellsPerRow + cx;

                /// if the next block movement direction is valid try to select an entry that is in that direction since there isn't guranteeed per say
                for(var i = index; i < icons.Count; i++) {
                    if(icons[i].Show && !icons[i].wall) {
                        selectedIconIndex = i;
                        break;
                    }
                }
            }

            /// as long as were in bounds we selected a new icon
            if (selectedIconIndex >= 0 && selectedIconIndex < icons.Count) {
                iconSelected = icons[selectedIconIndex];
            }
        }

        if (confirmPressed && iconSelected != null) {
            /// a lock out for not having acheived the required items
            if (iconSelected.canOpen) /// this will change over time when we gat stuff
                InvokeIcon(iconSelected);
            else {
                // The requirement error only opens while 7 or fewer apps are up. Past that the
                // press does nothing.
                if (lobby.Apps.Count <= 7) {
                    lobby.Apps.Add(new InfoMessage(lobby, msgType: InfoMessage.MessageType.Error, msg: Dialog.Clean("CC_Lobby_Intro_Error_Requirement")));
                    lobby.SelectNewApp();
                }
            }
            iconSelected = null;
            selectedIconIndex = -1;
            jumpPressed = false; // the same press is not also a step back
        }

        // Acts only on the press edge, so holding jump steps back once. Stopping at FileSystem
        // keeps navigation inside the file tree.
        if (jumpPressed && !prevJumpPressed) {
            /// go back in navigation simple as that
            if (currentNode?.ParentNode != null && currentNode.Name != "FileSystem") {
                MoveToFolder(currentNode.ParentNode);
                selectedIconIndex = -1;
                iconSelected = null;
            }
        }
        prevJumpPressed = jumpPressed;
    }

    private void InvokeIcon(ExplorerIcon iconSelected) {
        if (lobby.Apps.Count <= 5) // if theres too many we just dont open anything anymore
            iconSelected.App?.Invoke();
        else if (lobby.Apps.All(app => app.GetType() != typeof(InfoMessage) || ((InfoMessage)app).message != Dialog.Clean("CC_Lobby_Intro_Error_Ram"))) {
            /// we open an info message saying that we couldnt oepn due to running out of ram message
            lobby.Apps.Add(new InfoMessage(lobby, msgType: InfoMessage.MessageType.Error, msg: Dialog.Clean("CC_Lobby_Intro_Error_Ram"), title: "Setup Initialization Error"));
            lobby.SelectNewApp();
        }
    }

    private void LoadButtons() {
        buttons = [];

        /// we have our buttons
        var diskButton = new LobbyApp.Button(this, new Rectangle(0, 0, btnWidthTxt, 26), "Disk");
        diskButton.OnPressed += () => {
            var root = currentNode;
            while(root.ParentNode != null) {
                root = root.ParentNode;
            }
            // Goes to the first child of the document root's second child node, so the root needs
            // at least two children.
            MoveToFolder(root.ChildNodes[1].FirstChild);
        };
        buttons.Add(diskButton);

        var infoButton = new LobbyApp.Button(this, new Rectangle(btnWidthTxt, 0, btnWidthTxt, 26), "Info");
        infoButton.OnPressed += () => {
            if (lobby.Apps.Count <= 7) {
                lobby.Apps.Add(new InfoMessage(lobby, msg: Dialog.Clean("CC_Lobby_Intro_Explorer_Info"), title: "Explorer"));
                lobby.SelectNewApp();
            }
        };
        buttons.Add(infoButton);

        var viewButton = new LobbyApp.Button(this, new Rectangle(btnWidthTxt * 2, 0, btnWidthTxt, 26), "View");
        viewButton.OnPressed += () => {
            // Compact view halves the cell size, so the grid is laid out again.
            compactView = !compactView;
            RecheckIconLocations();
        };
        buttons.Add(viewButton);

        var backButton = new LobbyApp.Button(this, new(btnWidthTxt * 3, 0, btnWidthImg, 26), "", Framework.GetTexture("icons/explorerBack"));
        backButton.OnPressed += () => {
            // Back and Forward move stack_index without pushing, so the history survives stepping
            // through it.
            if (stack_index > 0)
                MoveToFolder(stack_nodes[--stack_index], false);
        };
        buttons.Add(backButton);

        var forwardButton = new LobbyApp.Button(this, new(btnWidthTxt * 3 + btnWidthImg, 0, btnWidthImg, 26), "", Framework.GetTexture("icons/explorerForward"));
        forwardButton.OnPressed += () => {
            if (stack_index < stack_nodes.Count - 1)
                MoveToFolder(stack_nodes[++stack_index], false);
        };
        buttons.Add(forwardButton);

        var upButton = new LobbyApp.Button(this, new(btnWidthTxt * 3 + btnWidthImg * 2, 0, 40, 26), "", Framework.GetTexture("icons/explorerUp"));
        upButton.OnPressed += () => {
            if (currentNode.ParentNode != null && currentNode.Name != "FileSystem") {
                MoveToFolder(currentNode.ParentNode);
            }
        };
        buttons.Add(upButton);
    }

    private XmlNode currentNode;
    /// <summary>
    /// With put_in_stack false, the history and stack_index stay as the back and forward buttons
    /// left them.
    /// </summary>
    public void MoveToFolder(XmlNode parent, bool put_in_stack = true) {
        if (parent == null) return;

        if (put_in_stack) {
            /// when we are in a sequence of back going to new locations will remove the forward stack so its just the backwards stack
            if (stack_index < stack_nodes.Count - 1) {
                var over = stack_nodes.Count - stack_index - 1;
                for (var i = 0; i < over; i++)
                    stack_nodes.RemoveAt(stack_nodes.Count - 1);
            }

            stack_nodes.Add(parent);
            // History holds at most 6 folders, and the oldest is dropped first.
            if (stack_nodes.Count > 6)
                stack_nodes.RemoveAt(0);

            stack_index = stack_nodes.Count - 1; /// get the top
        }

        /// title stuff
        var cur = parent;
        currentNode = parent;
        currentPath = parent.Name + "/";
        var limiter = 16;
        // The limiter allows at most 15 steps up. The walk stops at the FileSystem node, and that
        // node is kept in the path.
        while (cur.ParentNode != null && cur.Name != "FileSystem" && --limiter > 0) {
            cur = cur.ParentNode;
            currentPath = (cur.Name + "/" + currentPath);
        }
        // The rest relies on the path starting with FileSystem/. For example "FileSystem/C/Users/"
        // becomes "C:\Users\": spaces are dropped and a colon goes after the first character.
        if (currentPath == "FileSystem/")
            currentPath = "MyMountain";
        else
            currentPath = currentPath.Substring("FileSystem/".Length)
                .Replace("/", "\\")
                .Replace(" ", "")
                .Insert(1, ":");

        /// fetch the icons to display
        icons.Clear();
        foreach(XmlNode node in parent.ChildNodes){
            var icon = ReadFileSystemIcons.CreateIcon(node, this.lobby, this);
            if(icon != null) {
                var icon_temp = (ReadFileSystemIcons.IconInfo)icon;
                // At the top level names get ":/" so entries read like drive labels.
                string name = currentPath == "MyMountain" ? icon_temp.Name + ":/" : icon_temp.Name;
                // canOpen is passed as true, but the icon constructor overrides it for doors,
                // Temple_Gate and Vines.
                icons.Add(new ExplorerIcon(icon_temp.Icon, name, icon_temp.Action, true));
            }
        }
        RecheckIconLocations();
        // Old indices point into the previous list, so the selection is cleared.
        selectedIconIndex = -1;
        iconSelected = null;
    }

    /// lays the icons out on the grid and figures out when stuff should display
    public void RecheckIconLocations() {
        var dim = InnerDimensions;
        var iconWidth = compactView ? 30 : btnWidthImg; // same test compact layout
        /// we snap the icons to a grid
        var cellsPerRow = InnerDimensions.Width / iconWidth;
        var encroachingRows = (InnerDimensions.Height - iconTop) / iconWidth;

        var x = 0;
        var y = 0;
        foreach(var icon in icons) {
            // Walls take no grid cell, and their Show stays as the icon constructor set it.
            if (icon.wall) continue;
            /// if its a door run differant code 
            if (icon.Name.Contains("Door")) { /// its a door
                // The door flag is the name without its last five characters, so "Red_Door" checks
                // the flag "Red". Flags are read again on every layout, so items gained since the
                // folder opened take effect.
                icon.canOpen = PointsModule.SaveData.IsFlagTrue(icon.Name.Substring(0, icon.Name.Length - "_door".Length));
            }
            if (icon.Name == "Vines")
                icon.canOpen = PointsModule.SaveData.IsFlagTrue("Torch");
            if (icon.Name == "Temple_Gate")
                icon.canOpen = PointsModule.SaveData.IsFlagTrue("Tome");

            icon.RecalculatePosition(dim.Location, x, y, iconWidth);

            // Icons in rows past what fits below iconTop are hidden, so they are neither drawn nor
            // clickable. With an inner height of 170 that is 2 rows at 60 px or 4 rows at 30 px.
            icon.Show = y < encroachingRows;

            if(++x >= cellsPerRow) {
                x = 0;
                y++;
            }
        }
    }

    /// selects or opens the icon under the mouse
    private void OnMousePressed() {
        if (lobby.Mouse.MouseOnApp(this.lobby.Apps) == false || !Selected) return;
        // Only the first Pressed event before a Released acts. A click on the already selected
        // icon opens it, and a click on another icon selects it.
        if (isMousePressed == false) { /// preemptively set it as true of being true so double callbacks wont invalid states
            var still_selected = false;
            for (var i = 0; i < icons.Count; i++) {
                var ico = icons[i];
                if (!ico.Show) continue;

                if (ico.GetIconSelectionHitbox().Contains(lobby.Mouse.Position)) {
                    still_selected = true;
                    if(ico == iconSelected) {
                        /// a lock out for not having acheived the required items
                        if (ico.canOpen) /// this will change over time when we gat stuff
                            InvokeIcon(iconSelected);
                        else {
                            if (lobby.Apps.Count <= 7) {
                                lobby.Apps.Add(new InfoMessage(lobby, msgType: InfoMessage.MessageType.Error, msg: Dialog.Clean("CC_Lobby_Intro_Error_Requirement")));
                                lobby.SelectNewApp();
                            }
                        }
                        iconSelected = null;
                        selectedIconIndex = -1;
                    }
                    else {
                        iconSelected = ico;
                        selectedIconIndex = i;
                    }
                }
            }
            /// if you don't hit an icon, de select
            if (!still_selected)
                iconSelected = null;
        }
        // Set after the handling so more Pressed events before a release are ignored.
        isMousePressed = true;
    }
    /// just marking the events are being done so we can track real clicks versus state holds
    private void OnMouseReleased() {
        isMousePressed = false;
    }

    ///tracking so it isn't constantly editing stuff
    private int stack_index;
    private List<XmlNode> stack_nodes;


    private Point previousLocation = Point.Zero; /// last position of the inner dimensions
    /// ACTUAL RENDER HERE
    public override void InnerRender(Rectangle innerDimensions) {
        /// as the window is being dragged by the player we need to track and reposition our icons so we can complete the cursor detection
        if (WindowSizeChanged || innerDimensions.Location != previousLocation) {
            previousLocation = innerDimensions.Location;
            RecheckIconLocations();
        }

        Rectangle r;
        if (iconSelected != null && Selected) {
            var scale = compactView ? .5f : 1f;
            var select = iconSelected.GetIconSelectionHitbox();
            var center = select.Center.ToVector2();
            var wid = (int)(select.Width * scale);
            var hit = (int)(select.Height * scale);
            // The highlight is the 36 px hitbox scaled about its centre and grown by 4*scale on
            // each side. That makes it 44 px square normally and 22 px in compact view.
            var n_sel = new Rectangle((int)(center.X - wid / 2f) ,(int)(center.Y - hit / 2f), wid, hit);
            n_sel.Inflate((int)(4 * scale), (int)(4 * scale));
            Framework.DrawDitheredRect(n_sel, color: Framework.Color98.Cyan);
            Draw.HollowRect(n_sel, Framework.Color98.Cyan);
        }


        // Buttons whose right edge passes the inner width aren't drawn. The Up button ends at x
        // 295.
        foreach (var button in buttons)
            if (button.Dimensions.Right < innerDimensions.Width)
                button.Render(innerDimensions, Framework.Side.TopLeft);

        var topleft = innerDimensions.Location + new Point(0, btnHeight);
        r = new Rectangle(topleft.X, topleft.Y, innerDimensions.Width, barHeight);
        /// path bar
        Draw.Rect(r, Framework.Color98.White);
        Framework.DrawLitRect(r, Framework.RectColors.Indent);
        /// title icon
        if (currentPath == "MyMountain") {
            Framework.GetTexture("desktopicons/mymountain").Draw(topleft.ToVector2() + new Vector2(6, 0), new Vector2(0, 0), Color.White, scale: .5f);
        } else { 
            Framework.GetTexture("icons/folder").Draw(topleft.ToVector2() + new Vector2(6, 4), new Vector2(0, 0), Color.White, scale: .8f);
        }
        Framework.Font2.Draw(currentPath, topleft + new Point(8 * 3 + 2, 4), Color.Black, r);

        /// render the thumbnail location
        foreach(var icon in icons) {
            if(icon.Show && !icon.wall) {
                icon.Render(this, compactView);
            }
        }
        base.InnerRender(innerDimensions);
    }

    public class ExplorerIcon {
        public Action App;
        private MTexture Texture;
        public string Name;
        private string[] NameList;
        public bool Show;
        public bool wall = false;
        public bool canOpen = false;

        /// this is mutable based on the renderer
        public Point Position;
        private int cx = 0; //cellX
        private int cy = 0; //cellY

        public ExplorerIcon(string textureID, string name, Action app = null, bool canOpen = true) {
            Texture = Framework.GetTexture("desktopicons/" + textureID);
            Name = name;
            NameList = Name.Split(["{n}"], StringSplitOptions.RemoveEmptyEntries);
            App = app;
            if (name.Contains("Door")) { /// its a door
                this.canOpen = PointsModule.SaveData.IsFlagTrue(name.Substring(0, name.Length - "_door".Length));
                return;
            }
            // Without the Torch flag Strange_Wall is a hidden wall that gets no cell and no
            // selection. With the flag it shows like other icons. Either way its canOpen stays
            // false.
            if (name == "Strange_Wall") {
                if(PointsModule.SaveData.IsFlagTrue("Torch")){
                    Show = true;
                    wall = false;
                    return;
                }
                Show = false;
                wall = true;
                return;
            }
            if (name == "Temple_Gate") {
                this.canOpen = PointsModule.SaveData.IsFlagTrue("Tome");
                return;
            }
            if (name == "Vines") {
                this.canOpen = PointsModule.SaveData.IsFlagTrue("Torch");
                return;
            }
            this.canOpen = canOpen;
        }

        public void RecalculatePosition(Point topleft, int cx, int cy, int cellSize) { 
            this.cx = cx;
            this.cy = cy;
            // Position is the top centre of the cell, placed below the button row and the path
            // bar. With 60 px cells, cell (1,0) sits at (94, 52) from the inner top left.
            Position = topleft + (new Point(cx * cellSize + cellSize / 2 + 4, cy * cellSize + 8 + btnHeight + barHeight));
        }
        public Rectangle GetIconSelectionHitbox() {
            return new Rectangle(Position.X - 18, Position.Y, 36, 36);
        }
        public void Render(LobbyApp app, bool compactView) {
            float baseScale = compactView ? 0.5f : 1f;
            // Textures are scaled to 32 px tall, or 16 px in compact view, whatever their size.
            var scale = (32f / Texture.Height) * baseScale;
            Texture.Draw(Position.ToVector2(), new Vector2(Texture.Width / 2f , compactView ? -16 : 0), Color.White, scale: scale);

            if (!compactView) {
                // Names are split on "{n}" into lines drawn 12 px apart below the icon. Compact
                // view draws no names.
                for (int i = 0; i < NameList.Length; i++) {
                    Framework.Font2.Draw(NameList[i], Position + new Point(0, ((int)(36 * baseScale)) + (int)(12 * baseScale * i)), Color.Black, justify: new(0.5f, 0f));
                }
            }
        }
    }
}
