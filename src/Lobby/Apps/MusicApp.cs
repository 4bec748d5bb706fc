/*
 * Shows a lobby window that lists the soundtracks the player has unlocked, lets them pick a track,
 * and lets them turn music layers on and off. At construction the window gathers the albums it
 * will show: the "Lobby" album always, then each level whose "<name>_heart" save flag is true.
 * BuildUI turns those albums into label buttons and song buttons, plus the layer toggles and a
 * progression button. Song and layer buttons edit the level session's music state and then call
 * Apply to push it to playback. InnerRender positions the song rows each frame from the scroll
 * amount inside a scissor clip, and enables only song rows that are fully visible. BuildUI needs
 * unlockedOSTs filled first, and InnerRender relies on BuildUI having created the scroll bar.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    /// <summary>
    /// A non-resizable lobby window whose list content is fixed at construction. Albums unlocked
    /// later only appear in a newly constructed window, because LoadUnlockedOSTs and BuildUI run
    /// from the constructor alone.
    /// </summary>
    public class MusicApp : LobbyApp {
        /// <summary>
        /// One album as shown in the list. It pairs the heading text with the tracks taken from the
        /// matching songRegistry entry.
        /// </summary>
        private class GameOST
        {
            /// <summary>
            /// Heading text; BuildUI wraps it in tildes for the album label.
            /// </summary>
            public string DisplayName;
            /// <summary>
            /// Each tuple holds the text shown on a song button and the audio event path it plays.
            /// The list is the same object stored in songRegistry, because List is a reference type
            /// and LoadUnlockedOSTs assigns it without copying.
            /// </summary>
            public List<(string trackName, string trackID)> Songs;
        }
        /// <summary>
        /// Albums in display order. "Lobby" comes first, then the unlocked levels in the order of
        /// levelNames.
        /// </summary>
        private List<GameOST> unlockedOSTs = new List<GameOST>();
        /// <summary>
        /// Every row of the scrolling list in top-to-bottom order: album labels and their songs
        /// interleaved. InnerRender lays rows out by their index in this list, not by the
        /// rectangles given at construction.
        /// </summary>
        private List<Button> songButtons = new List<Button>();
        /// <summary>
        /// The subset of songButtons that are album headings. InnerRender checks membership here to
        /// keep headings disabled whatever their visibility.
        /// </summary>
        private List<Button> labelButtons = new List<Button>();
        private Button progressionButton; //Temporary, for enabling additional details in a song
        /// <summary>
        /// Text of the last track chosen, shown in the window title. It is only written here and
        /// starts out null until a song is clicked.
        /// </summary>
        private string currentlyPlaying;
        /// <summary>
        /// Level keys checked for unlocks. Each name builds the save flag "&lt;name&gt;_heart", and
        /// a name only yields an album when songRegistry also has that exact key. The order here is
        /// the order albums appear in the list.
        /// </summary>
        private readonly string[] levelNames = [
            "ashleybl",
            "Brutal_Orchestra",
            "CatAndComparator",
            "Catbird",
            "CatbirdDadish",
            "Dadish",
            "earthblade",
            "Echo",
            "evaCelestris",
            "evaPortal",
            "Flamecrafter113",
            "GeometryDash",
            "Ghajestis",
            "Inferno_",
            "Knight",
            "LastLocationUnknown",
            "NetscapeNavigator",
            "Pointside",
            "probanana",
            "QueenOfThievesNew",
            "Terraria",
            "vvvvvv",
            "puffleLaunchRace",
            "JustADream",
            "FIERecyclingPlant",
            "curly",
            "CCKids",
            "Adam Korinek",
            "pointside",
            "Flamecrafter113_B",
            "Terracraft",
            "evaFusion"
        ];
        /// <summary>
        /// Maps a level key to its album heading and track list, where each track is (button text,
        /// audio event path). Keys come from levelNames plus "Lobby", which LoadUnlockedOSTs adds
        /// unconditionally. Dictionary lookups here use the default case-sensitive string comparer,
        /// so "Pointside" in levelNames finds no entry while "pointside" does. The "Knight" entry's
        /// heading also gates the extra layer buttons in BuildUI.
        /// </summary>
        private readonly Dictionary<string, (string OSTName, List<(string trackName, string trackID)> tracklist)> songRegistry = new()
        {
            {"ashleybl", ("Omori: Deeper Dreams", new List<(string, string)>
            {
                ("Salted Salmon - Tidewell", "event:/ashleybl/citytheme"),
                ("Omocat - Jawbreaker", "event:/ashleybl/CCjawbreaker"),
                ("Omocat - Underwater Highway", "event:/ashleybl/CCunderwaterHighway"),
                ("Omocat - Lost Library", "event:/ashleybl/lostlibrary"),
            })
            },
            {"Brutal_Orchestra", ("Madeline's Brutal Orchestra", new List<(string, string)>
            {
                ("Publio Delgado - Give A Man A Fish", "event:/CC/CC_BrutalOrchestra/CC_MBO_GiveAManAFish"),
                ("Publio Delgado - Teach A Fish To Man", "event:/CC/CC_BrutalOrchestra/CC_MBO_TeachAFishToMan"),
                ("Publio Delgado - To See Her Again", "event:/CC/CC_BrutalOrchestra/CC_MBO_ToSeeHerAgain"),
                ("Publio Delgado - Hell", "event:/CC/CC_BrutalOrchestra/CC_MBO_Hell"),
                ("Publio Delgado - The Flarb Gym", "event:/CC/CC_BrutalOrchestra/CC_BO_TheFlarbGym"),
                ("Publio Delgado - Intro", "event:/CC/CC_BrutalOrchestra/CC_BO_IntroFull"),
                ("Publio Delgado - Bronzo", "event:/CC/CC_BrutalOrchestra/CC_BO_Bronzo"),
                ("Publio Delgado - Zanguango", "event:/CC/CC_BrutalOrchestra/CC_BO_guitar")
            })
            },
            {"CatAndComparator", ("Minecraft: Otherside", new List<(string, string)>
            {
                ("Lena Raine - Pigstep", "event:/CC/CC_Minecraft/CC_Minecraft_Pigstep")
            })
            },
            {"Catbird", ("Catbird: The Cat-Astrophe Resolve", new List<(string, string)>
            {
                ("Julien Mier - Marda", "event:/CC/CC_Catbird/music"),
                ("Julien Mier - Space", "event:/CC/CC_Catbird/music_space"),
                ("Julien Mier - Catbird", "event:/CC/CC_Catbird/musiccat"),
                ("Julien Mier - Grasi", "event:/CC/CC_Catbird/musicforest"),
            })
            },
            {"Dadish", ("Dadish: The Treasure Hunt", new List<(string, string)>
            {
                ("Thomas Young - Abaro Woods", "event:/smartynotchy/forest"),
                ("Thomas Young - Strando Beach", "event:/smartynotchy/beach"),
                ("Thomas Young - Monto Mountain", "event:/smartynotchy/snow"),
                ("Thomas Young - Kastelo Fortress", "event:/smartynotchy/castle"),
                ("Thomas Young - Bossfight", "event:/smartynotchy/boss"),
                ("Thomas Young - Fungo Cave", "event:/smartynotchy/mushroom"),
            })
            },
            {"earthblade", ("Earthblade: The Blade Left Behind", new List<(string, string)>
            {
                ("Lena Raine - Accept your fate", "event:/CrossoverCollab/Earthblade/ACCEPT_YOUR_FATE"),
                ("Lena Raine - Child of the Earth", "event:/CrossoverCollab/Earthblade/Child_of_the_Earth"),
                ("Lena Raine - Earth's Cry", "event:/CrossoverCollab/Earthblade/Earths_Cry"),
                ("Lena Raine - Poison in the Roots", "event:/CrossoverCollab/Earthblade/Poison_in_the_Roots")
            })
            },
            {"Echo", ("Subnautica: Just Breathe", new List<(string, string)>
            {
                ("Yoshachobi - The Evil Water", "event:/CC/CC_SubnauticaInt/TheEvilWater"),
                ("Juno - The Ocean Floor", "event:/CC/CC_SubnauticaInt/TheOceanFloor"),
                ("Simon Chylinski - Precursor Ruins", "event:/CC/CC_SubnauticaInt/WaterMusic"),
            })
            },
            {"evaCelestris", ("Celestris", new List<(string, string)>
            {
                ("Teruo Taniguchi (Tetris 99) - Main Theme", "event:/celestris/music/MainTheme"),
                ("Touhou - Peaceful Romancer", "event:/celestris/music/PeacefulRomancer"),
                ("Original Kyle - Starjump", "event:/celestris/music/StarjumpOriginalKyle"),
                ("Thegur90 (Monika's D-Sides) - True Love", "event:/celestris/music/TrueLoveFast"),
                ("yumiphara - Clownpiece", "event:/celestris/music/clownpiece"),
            })
            },
            {"evaPortal", ("Portal: GLaDOS Revenge III: The Day Of Death", new List<(string, string)>
            {
                ("Aperture Science - Science Is Fun", "event:/portal/music/ScienceIsFun"),
                ("Aperture Science - Turret Wife Serenade", "event:/portal/music/TurretWifeSerenade"),
                ("Aperture Science - You Know Her", "event:/portal/music/YouKnowHer"),
                ("Aperture Science - Nightclub", "event:/portal/music/nightclub")
            })
            },
            {"Flamecrafter113", ("A Hat In Time: Temporal Rift", new List<(string, string)>
            {
                ("Pascal Michael Stiefel - Clocktowers Beneath the Sea", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/ClocktowersBeneathTheSea"),
                ("Pascal Michael Stiefel - Scootin' Through Clocktowers Beneath the Sea", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/ScootinBeneathTheSea"),
                ("AdulescensFMusic - Clocktowers Beneath the Sea (Remix)", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/RemixBeneathTheSea"),
                ("Pascal Michael Stiefel - Dreaming Beneath the Sea", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/DreamingBeneathTheSea"),
                ("Pascal Michael Stiefel - TimePiece Released", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/NearTimepiece"),
                ("Pascal Michael Stiefel - Beta Credits", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/BonusTracks/BetaCredits"),
                ("Pascal Michael Stiefel - Peace And Tranquility", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/PeaceAndTranquility"),
                ("Pascal Michael Stiefel - Collapsing Rift", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/RiftCollapse"),
                ("Pascal Michael Stiefel - Deathwish TimePiece Released", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/NearDeathWishTimePiece")
            })
            },
            {"GeometryDash", ("Celeste Dash", new List<(string, string)>
            {
                ("RobTop - Main Menu","event:/CrossoverCollab/Xelk1/Music/Menu"),
                ("Ocular Miracle - Stay Inside Me","event:/CrossoverCollab/Xelk1/Music/Practice"),
                ("TMM32 - Ultimate Destruction","event:/CrossoverCollab/Xelk1/Music/UltimateDestruction"),
                ("F777 - Sonic Blaster","event:/CrossoverCollab/Xelk1/Music/SonicBlaster"),
                ("meganeko - Battle Jam","event:/CrossoverCollab/Xelk1/Music/BattleJam"),
                ("MDK - Critical Hit","event:/CrossoverCollab/Xelk1/Music/CriticalHit"),
                ("Dunderpatrullen - How to Adventure (part I)","event:/CrossoverCollab/Xelk1/Music/HowToAdventure"),
                ("Dunderpatrullen - How to Adventure (part II)","event:/CrossoverCollab/Xelk1/Music/HowToAdventure_ending")
            })
            },
            {"Ghajestis", ("Subnautica: Lost River", new List<(string, string)>
            {
                ("Ghajestis - Gym","event:/CC/CC_SubnauticaInt/LostRiver"),
                ("Simon Chylinski - Lost River","event:/CC/CC_Ghajestis/CC_Ghajestis_LostRiver"),
                ("Simon Chylinski - Inactive Lava Zone","event:/CC/CC_Ghajestis/CC_Ghajestis_FearTheReaper")
            })
            },
            {"Inferno_", ("World Domination Contest", new List<(string, string)>
            {
                ("Toby Fox - Dark Truth","event:/CCDeltarune/dark_Truth"),
                ("Toby Fox - Cyber Field","event:/CCDeltarune/cyber_Field"),
                ("Toby Fox - Cyber City","event:/CCDeltarune/cyber_City"),
                ("Inferno_ - Cyber City (Alt Version)","event:/CC/CC_Deltarune/CC_Deltarune_cybercover"),
                ("Inferno_ - Cyber City (Piano Version)","event:/CC/CC_Deltarune/CC_Deltarune_music_piano_city"),
                ("Toby Fox - Queen","event:/CCDeltarune/queen"),
                ("Toby Fox - Spamton","event:/CC/CC_Deltarune/CC_Deltarune_spamton"),
                ("Toby Fox - Rouxls Kaard","event:/CC/CC_Deltarune/CC_Deltarune_rouxls"),
                ("Toby Fox - Pandora Palace","event:/CCDeltarune/pandora_Palace"),
                ("Toby Fox - Digital Roots","event:/CC/CC_Deltarune/CC_Deltarune_digitalroots"),
                ("Toby Fox - Real Boy","event:/CC/CC_Deltarune/CC_Deltarune_realboy"),
                ("Toby Fox - Dialtone","event:/CC/CC_Deltarune/CC_Deltarune_dialtone"),
                ("Toby Fox - BIG SHOT","event:/CC/CC_Deltarune/CC_Deltarune_bigshot"),
                ("Toby Fox - Party","event:/CC/CC_Deltarune/CC_Deltarune_party")
            })
            },
            {"Knight", ("Hollow Knight: Ruins of Hallownest", new List<(string, string)>
            {
                ("Juno - Forgotten Crossroads", "event:/CC/CC_HollowKnight/ForgottenCrossroads"),
                ("Juno - Greenpath", "event:/CC/CC_HollowKnight/Greenpath"),
                ("Juno - City of Tears", "event:/CC/CC_HollowKnight/CityOfTears"),
                ("Juno - Crystal Peak", "event:/CC/CC_HollowKnight/CrystalPeak"),
                ("Juno - Fog Canyon", "event:/CC/CC_HollowKnight/FogCanyon"),
                ("Juno - Fungal Wastes", "event:/CC/CC_HollowKnight/FungalWastes"),
                ("Juno - Kingdom's Edge", "event:/CC/CC_HollowKnight/KingdomsEdge"),
                ("Christopher Larkin - No Eyes", "event:/CC/CC_HollowKnight/NoEyes"),
                ("Juno - Resting Grounds", "event:/CC/CC_HollowKnight/RestingGrounds"),
                ("Juno - Queen's Gardens", "event:/CC/CC_HollowKnight/QueensGardens"),
                ("Juno - White Palace", "event:/CC/CC_HollowKnight/WhitePalace"),
                ("Yoshachobi - Decisive Battle", "event:/CC/CC_HollowKnight/DecisiveBattle"),
                ("Juno - The Hollow Knight", "event:/CC/CC_HollowKnight/TheHollowKnight"),
                ("Juno - Radiance", "event:/CC/CC_HollowKnight/Radiance")
            })
            },
            {"LastLocationUnknown", ("It Steals: Last Location: Unknown", new List<(string, string)>
            {
                ("Zeekerss - Neverending Chase","event:/CC/CC_Nukecy/CC_Nukecy_it_steals_full"),
                ("Zeekerss - Darkness","event:/CC/CC_Nukecy/CC_Nukecy_le_ambiance"),
            })
            },
            {"NetscapeNavigator", ("Netscape Navigator", new List<(string, string)>
            {
                ("Kosei Diamond - Netscape Theme","event:/CC/CC_Lobby/CC_Lobby1"),
                ("Cave Story: Moonsong (Outer Wall)","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_CaveStoryEasy"),
                ("Cave Story: Moonsong (Remastered)","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_CaveStoryHard"),
                ("Sonic: Green Hill Zone","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_GreenHill"),
                ("Pizza Tower: Hot Spaguetti","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_hotspaguetti"),
                ("Pizza Tower: Meatophobia","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_Meatophobia"),
                ("Pizza Tower: Pizza Time","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_pizzatime"),
                ("Undertale: Ruins","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_Ruins"),
                ("Yume Nikki: Dark Event", "event:/CC/CC_Lobby/CC_NetscapeKosei/CC_YumeScary"),
                ("Kosei Diamond - Yume Nikki: Bask In The Sun","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_YumeNikki"),
                ("Hollow Knight: Path of Pain","event:/CC/CC_Lobby/CC_NetscapeKosei/CC_pathofpain")
            })
            },
            {"probanana", ("Super Paper Mario: Whoa Zone", new List<(string, string)>
            {
                ("proxdxd03 - Whoa!","event:/probanana/WhoaZone")
            })
            },
            {"QueenOfThievesNew", ("Queen of Thieves", new List<(string, string)>
            {
                ("ZeptoLab - Dungeon","event:/CC/CC_QueenOfThieves/QoTMusic"),
                ("ZeptoLab - Main Hub","event:/CC/CC_QueenOfThieves/QoTMusic2")
            })
            },
            {"Terraria", ("Celesterraria", new List<(string, string)>
            {
                ("Scott Lloyd Shelly - Bossfight","event:/CC/CC_KoseiDiamond_BossLoop"),
                ("Scott Lloyd Shelly - Corruption","event:/CC/CC_KoseiDiamond_Corruption"),
                ("Scott Lloyd Shelly - Desert","event:/CC/CC_KoseiDiamond_Desert"),
                ("Scott Lloyd Shelly - Dungeon","event:/CC/CC_KoseiDiamond_Dungeon"),
                ("Scott Lloyd Shelly - Echo Fog","event:/CC/CC_KoseiDiamond_EchoFog"),
                ("Scott Lloyd Shelly - Jungle","event:/CC/CC_KoseiDiamond_Jungle"),
                ("Scott Lloyd Shelly - Ocean","event:/CC/CC_KoseiDiamond_Ocean"),
                ("Scott Lloyd Shelly - Forest","event:/CC/CC_KoseiDiamond_Overworld"),
                ("Scott Lloyd Shelly - Party","event:/CC/CC_KoseiDiamond_Party"),
                ("Scott Lloyd Shelly - Rain","event:/CC/CC_KoseiDiamond_Rain"),
                ("Scott Lloyd Shelly - Sky","event:/CC/CC_KoseiDiamond_Sky"),
                ("Scott Lloyd Shelly - Snow","event:/CC/CC_KoseiDiamond_Snow"),
                ("Scott Lloyd Shelly - Space","event:/CC/CC_KoseiDiamond_Space"),
                ("DM DOKURO - Sunken Sea","event:/CC/CC_KoseiDiamond_Sunkensea"),
                ("Scott Lloyd Shelly - Underground","event:/CC/CC_KoseiDiamond_Underground"),
                ("Scott Lloyd Shelly - Underworld","event:/CC/CC_KoseiDiamond_Underworld"),
            })
            },
            {"vvvvvv", ("VVVVVV: Bentley's Paradox", new List<(string, string)>
            {
                ("SoulEye - Choice", "event:/CC/CC_VVVVVV/VVVVVV_Pause"),
                ("SoulEye - Elephant Room", "event:/CC/CC_VVVVVV/VVVVVV_PipeDream"),
                ("SoulEye - The End", "event:/CC/CC_VVVVVV/VVVVVV_Plenary"),
                ("SoulEye - Predestined Fate", "event:/CC/CC_VVVVVV/VVVVVV_PredestinedFate"),
                ("SoulEye - Pressure Cooker", "event:/CC/CC_VVVVVV/VVVVVV_PressureCooker"),
                ("SoulEye - Passion for Exploring", "event:/VVVVVV/passion-for-exploring"),
                ("SoulEye - Positive Force", "event:/VVVVVV/positive-force"),
                ("SoulEye - Pushing Onwards", "event:/VVVVVV/pushing-onwards"),
                ("SoulEye - Potential for Anything", "event:/VVVVVV/potential-for-anything"),
                ("EpochGMD - Positive Force (Remix)", "event:/VVVVVV/positive-force-remix"),
            })
            },
            {"Lobby", ("Crossover Collab", new List<(string, string)>
            {
                ("Salted Salmon - Lobby Theme", "event:/CC/CC_Lobby/CC_Lobby3"),
                ("Salted Salmon - Overworld Theme", "event:/CC/CC_Lobby/CC_Lobby4"),
            })
            },
            {"puffleLaunchRace", ("Puffle Launch Race", new List<(string, string)>
            {
                ("Club Penguin - Ramp It Up!","event:/probanana/PuffleLaunch"),
            })
            },
            {"JustADream", ("Yume Nikki: Just A Dream", new List<(string, string)>
            {
                ("Kikiyama - Checkered Path", "event:/CC/CC_LostInDreams/CC_CheckeredPath"),
                ("Kikiyama - Desert Party", "event:/CC/CC_LostInDreams/CC_DesertParty"),
                ("Kikiyama - Docks", "event:/CC/CC_LostInDreams/CC_Docks"),
                ("Kikiyama - End", "event:/CC/CC_LostInDreams/CC_DreamEnd"),
                ("Kikiyama - Face Carpet", "event:/CC/CC_LostInDreams/CC_FaceCarpet"),
                ("Kikiyama - FC Basement", "event:/CC/CC_LostInDreams/CC_FCBasement"),
                ("Kikiyama - FC Dungeon", "event:/CC/CC_LostInDreams/CC_FCDungeon"),
                ("Kikiyama - FC Forest", "event:/CC/CC_LostInDreams/CC_YumeForest"),
                ("Kikiyama - FC Village", "event:/CC/CC_LostInDreams/CC_FCVillage"),
                ("Kikiyama - FC World Map", "event:/CC/CC_LostInDreams/CC_FCWorldMap"),
                ("Kikiyama - Footprint", "event:/CC/CC_LostInDreams/CC_Footprint"),
                ("Kikiyama - Forest World", "event:/CC/CC_LostInDreams/CC_Forest"),
                ("Kikiyama - Ghost World", "event:/CC/CC_LostInDreams/CC_GhostWorld"),
                ("Kikiyama - Hell", "event:/CC/CC_LostInDreams/CC_Hell"),
                ("Kikiyama - Neon World", "event:/CC/CC_LostInDreams/CC_NeonNumber"),
                ("Kikiyama - Neon Path", "event:/CC/CC_LostInDreams/CC_NeonPath"),
                ("Kikiyama - Pink Sea", "event:/CC/CC_LostInDreams/CC_PinkSea"),
                ("Kikiyama - Poniko (Day)", "event:/CC/CC_LostInDreams/CC_PonikoDay"),
                ("Kikiyama - Poniko (Night)", "event:/CC/CC_LostInDreams/CC_PonikoNight"),
                ("Kikiyama - Shield Folk World", "event:/CC/CC_LostInDreams/CC_ShieldFolkWorld"),
                ("Kikiyama - Snow World", "event:/CC/CC_LostInDreams/CC_SnowWorld"),
                ("Kikiyama - Swamp", "event:/CC/CC_LostInDreams/CC_Swamp"),
                ("Kikiyama - Train", "event:/CC/CC_LostInDreams/CC_Train"),
                ("Kikiyama - Uboa", "event:/CC/CC_LostInDreams/CC_Uboa"),
                ("Kikiyama - White Desert", "event:/CC/CC_LostInDreams/CC_WhiteDesert")
            })
            },
            {"FIERecyclingPlant", ("F.I.E. Recycling Plant", new List<(string, string)>
            {
                ("Wish Volo - Future Is Eco","event:/2024StoryContest/Song"),
                ("Wish Volo - Uncycled","event:/2024StoryContest/Uncycled"),
            })
            },
            {"curly", ("Curly Brace Dance", new List<(string, string)>
            {
                ("Cool&Create - Night of Nights (Flowering Night remix)", "event:/curly/flowernight")
            })
            },
            {"CCKids", ("C.C. Kids", new List<(string, string)>
            {
                ("Title Theme", "event:/CC/CCKids/CCKidsMusicIntro"),
                ("The Garden", "event:/CC/CCKids/CCKidsMusic"),
                ("Mountain View", "event:/CC/CCKids/CCKidsMusic2"),
                ("Gopher Grove", "event:/CC/CCKids/CCKidsMusic3"),
                ("Ice Climber", "event:/CC/CCKids/CCKidsMusic4"),
                ("Balloon Trip", "event:/CC/CCKids/CCKidsMusic5")
            })
            },
            {"Adam Korinek", ("The Treehouse Woman", new List<(string, string)>
            {
                ("Valtteri Hanhijoki - Silence", "event:/CC_AdamKorinek/Silence"),
                ("Valtteri Hanhijoki - Almost There", "event:/CC_AdamKorinek/Almost There")
            })
            },
            {"pointside", ("Pointside", new List<(string, string)>
            {
                ("Salted Salmon - Pointside", "event:/CC/CC_Lobby/CC_Lobby2"),
                ("Journey of the Prairie King - Overworld", "event:/CC/CC_Pointside/CC_Pointside_PrairieMusic"),
                ("Simon Chylinski - Red Alert", "event:/CC/CC_Pointside/CC_Pointside_SubnauticaGm"),
                ("Kirby - Planet Robobot", "event:/CC/CC_Pointside/CC_Pointside_Kirby"),
                ("MBO/Lena Raine - Venus x Brutal Orchestra (Mix by EllaTAS)", "event:/CC/CC_Pointside/CC_Pointside_VenusMBO")
            })
            },
            {"Flamecrafter113_B", ("Time Rift Modding Tools", new List<(string, string)>
            {
                ("NoteBlock - Clocktowers Beneath The Sea (Remix)", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/AltSideBeneathTheSea"),
                ("Pascal Michael Stiefel - Alternate TimePiece Released", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/NearAlternateTimePiece"),
                ("Pascal Michael Stiefel - Death Wish Anticipation", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/CautionBelowTheAbyss"),
                ("Pascal Michael Stiefel - Death Wish", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/DeathWish"),
                ("Pascal Michael Stiefel - Killing Two Birds", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/KillingTwoBirds"),
                ("Pascal Michael Stiefel - Up to No Good", "event:/FlamecrafterCollabs/FlamecrafterCrossover_AHiT/BonusTracks/UpToNoGood")
            })
            },
            {"Terracraft", ("Terracraft", new List<(string, string)>
            {
                ("Noele Veerod - Understep","event:/CC/CC_KoseiDiamond_Understep")
            })
            },
            {"CatbirdDadish", ("The Tale of a Rad Cat", new List<(string, string)>
            {
                ("Main Theme", "event:/CC/CC_CatbirdDadish/CatbirdDadish"),
            })
            },
            {"evaFusion", ("Cakes and Squids", new List<(string, string)>
            {
                ("Jonas Tyroller - Mama Squid","event:/fusion/mama_squid"),
                ("DoDonPachi SaiDaiOuJou - Michi (Mix by Van Artic)","event:/fusion/dodonpachi05"),
            })
            }
        };

        /// <summary>
        /// Layer toggle buttons in layer order: layers 1–4, then 5–9 when unlocked. InnerRender
        /// maps position l in this list to currentLayers[l + 1], so this order must stay aligned
        /// with layer numbers.
        /// </summary>
        private List<Button> layerButtons = new List<Button>();
        /// <summary>
        /// On/off value per music layer, indexed by layer number. Only indexes 1 to 9 are read or
        /// written here; 0 means off and 1 means on.
        /// </summary>
        private float[] currentLayers = new float[11];
        /// <summary>
        /// Total pixel height of the song list, used to size the scroll bar. Computed once in
        /// BuildUI.
        /// </summary>
        private int contentHeight;
        /// <summary>
        /// Created in BuildUI. InnerRender reads its scrollAmount to offset the song rows.
        /// </summary>
        private ScrollBar verticalScrollBar;

        /// <summary>
        /// The window opens at (4, 4) with the minimum size unless the caller passes dimensions.
        /// Steps run in a set order: albums are loaded before BuildUI, because BuildUI iterates
        /// unlockedOSTs and checks for the "Knight" album.
        /// </summary>
        public MusicApp(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
            WindowTitle = "Music";
            WindowIcon = Framework.GetTexture("icons/music", true);
            MinimumSize = new Point(366, 300);
            // The ?? falls back to a 366×300 window when no rectangle is given.
            WindowDimensions = windowDimensions ?? new Rectangle(4, 4, MinimumSize.X, MinimumSize.Y);
            // Song row widths are taken from WindowDimensions.Width when BuildUI runs. With
            // resizing off, the window keeps the width those rows were built for.
            CanResize = false;

            // Must run before BuildUI, which reads unlockedOSTs.
            LoadUnlockedOSTs();
            // Marks layer 1 as on from the start, so its button renders green and its first click
            // turns it off. The other layers start at 0.
            currentLayers[1] = 1;
            BuildUI();
            // Writes every save flag to the verbose log as one comma-separated line.
            Logger.Verbose("CrossoverCollab", $"Active flags: {string.Join(", ", PointsModule.SaveData.Flags)}");
        }

        /// <summary>
        /// Builds unlockedOSTs. The "Lobby" album is added without any flag check, then each
        /// levelNames entry is added when its heart flag is true and songRegistry has the key. For
        /// example, "vvvvvv" is added only if "vvvvvv_heart" is set. Names without a registry entry
        /// are skipped silently.
        /// </summary>
        private void LoadUnlockedOSTs()
        {
            //Tutorial
            if (songRegistry.TryGetValue("Lobby", out (string OSTName, List<(string trackName, string trackID)> tracklist) lobbyEntry))
            {
                // Deconstructs the registry tuple into heading text and track list.
                var (lobbyDisplayName, lobbySongs) = lobbyEntry;
                unlockedOSTs.Add(new GameOST { DisplayName = lobbyDisplayName, Songs = lobbySongs });
            }
            
            // Iterates levelNames rather than the dictionary, so album order follows the array and
            // not the dictionary's enumeration order.
            foreach (var level in levelNames)
            {
                // The flag name is the level key with "_heart" appended, case kept as written.
                string requiredFlag = $"{level}_heart";
                // The ContainsKey check keeps the indexer below from throwing for names that have
                // no registry entry.
                if (PointsModule.SaveData.IsFlagTrue(requiredFlag) && songRegistry.ContainsKey(level))
                {
                    // Shares the registry's list object, so a change to this album's Songs would
                    // also change songRegistry.
                    var (displayName, songs) = songRegistry[level];
                    unlockedOSTs.Add(new GameOST { DisplayName = displayName, Songs = songs });
                }
            }
        }

        /// <summary>
        /// Creates every child button. Album labels and song rows go into songButtons in display
        /// order, and their Y is left at 0 because InnerRender positions them. Layer buttons 1–4
        /// are always made, 5–9 only when the "Knight" album is unlocked. The progression button
        /// and the scroll bar come last. The height total is built from 16 pixels per row: for the
        /// Lobby album alone with its 2 tracks, 16 + 2×16 = 48, plus one more 16 = 64, plus 10
        /// gives contentHeight 74.
        /// </summary>
        private void BuildUI()
        {
            const int songLabelSize = 16; //Default line height
            // Running height of the list so far; it ends up as the basis for contentHeight.
            int songLabelOffset = 0; //Starting point for the first label
            songButtons.Clear();  // Clear the songs list before rebuilding
            labelButtons.Clear(); // Clear the label list too

            // Each album contributes one heading row followed by one row per track.
            foreach (GameOST album in unlockedOSTs)
            {
                // Add the album title as a disabled (unclickable) button
                Button albumLabel = new Button(this, new Rectangle(-2, 0, WindowDimensions.Width - 20, songLabelSize), $"~{album.DisplayName} ~")
                {
                    DisabledColors = {
                        FillColor = Framework.Color98.Black, //Slightly Off-Black
                        TextColor = Framework.Color98.White, //Artist Pastel White
                        RectColors = new Framework.RectColors(Framework.Color98.Black)
                    },
                    Disabled = true // Makes it non-interactive (Just a label)
                };

                // Each heading is added to both lists: labelButtons identifies it as a heading,
                // and songButtons gives it its row position.
                labelButtons.Add(albumLabel);
                songButtons.Add(albumLabel);

                //Moves on to the first song
                songLabelOffset += songLabelSize;

                // PathName is captured by the click handler below, so each button plays its own
                // track.
                foreach (var (songName, PathName) in album.Songs)
                {
                    Button songButton;
                    
                    //All themes of the album
                    songButton = new Button(this, new Rectangle(-2, 0, WindowDimensions.Width - 20, songLabelSize), songName)
                    {
                        OnReleased = () => {
                            //Switching music using play() gets messered up by Toasts, therefore we must use the event parameter.
                            lobby.SceneAs<Level>().Session.Audio.Music.Event = SFX.EventnameByHandle(PathName);
                            // Apply pushes the changed event to playback before the progress reset
                            // below, so the reset applies to the newly selected track.
                            lobby.SceneAs<Level>().Session.Audio.Apply();
                            
                            // Records the chosen track and shows it in the window title, for
                            // example "Music - " followed by the button text.
                            currentlyPlaying = songName;
                            WindowTitle = $"Music - {currentlyPlaying}";

                            // Resets the progress parameter to 0 so each selected track starts
                            // from progress 0, then applies again.
                            lobby.SceneAs<Level>().Session.Audio.Music.SetProgress(0);
                            lobby.SceneAs<Level>().Session.Audio.Apply();
                        }
                    };

                    // Song rows follow their heading in songButtons, and that order is their
                    // vertical order on screen.
                    songButtons.Add(songButton);
                    songLabelOffset += songLabelSize;
                }
            }

            // Cleared alongside the song lists, so a second BuildUI call would not duplicate the
            // layer buttons.
            layerButtons.Clear();

            const int tileSize = 16;
            int tileOffset = 6;
            int x = 2;
            int y = 2;

            // Layers 1–4
            for (int l = 0; l < 4; l++)
            {
                int layerParamIndex = l + 1; // Layers 1–4
                // Tiles are 16 pixels wide but spaced 10 pixels apart (16 − 6), so neighbours
                // overlap by 6 pixels. X runs 2, 12, 22, 32 for layers 1–4.
                Rectangle layerBounds = new Rectangle(x + (tileSize - tileOffset) * l, y, tileSize, tileSize);
                Button layerLabelButton = new Button(this, layerBounds, (layerParamIndex).ToString())
                {
                    OnReleased = () => {
                        // Toggles between 0 and 1. Any value other than 0 is treated as on and
                        // becomes 0.
                        currentLayers[layerParamIndex] = currentLayers[layerParamIndex] == 0 ? 1 : 0;
                        // The new value goes to the session's music state for this layer, and
                        // Apply sends it to playback.
                        lobby.SceneAs<Level>().Session.Audio.Music.Layer(layerParamIndex, currentLayers[layerParamIndex]);
                        lobby.SceneAs<Level>().Session.Audio.Apply();
                    }
                };
                layerButtons.Add(layerLabelButton);
            }

            // Layers 5–9 if they're unlocked
            if (unlockedOSTs.Exists(ost => ost.DisplayName == songRegistry["Knight"].OSTName))
            {
                // Continues the same spacing, so layers 5–9 sit at X = 42, 52, 62, 72, 82. They
                // exist only when the album whose heading matches the "Knight" registry entry is
                // in unlockedOSTs.
                for (int l = 4; l < 9; l++)
                {
                    int layerParamIndex = l + 1; // Layers 5–9
                    Rectangle layerBounds = new Rectangle(x + (tileSize - tileOffset) * l, y, tileSize, tileSize);
                    Button layerLabelButton = new Button(this, layerBounds, (layerParamIndex).ToString())
                    {
                        OnReleased = () => {
                            currentLayers[layerParamIndex] = currentLayers[layerParamIndex] == 0 ? 1 : 0;
                            lobby.SceneAs<Level>().Session.Audio.Music.Layer(layerParamIndex, currentLayers[layerParamIndex]);
                            // For these layers the value is also set as a named parameter, for
                            // example "layer7", in addition to the Layer call.
                            lobby.SceneAs<Level>().Session.Audio.Music.Param("layer" + layerParamIndex, currentLayers[layerParamIndex]);
                            lobby.SceneAs<Level>().Session.Audio.Apply();
                        }
                    };
                    layerButtons.Add(layerLabelButton);
                }
            }
            
            //Temporary size for this thing
            int progressionWidth = 68;
            // Places the button near the horizontal middle of the inner area, shifted 52 pixels
            // left. InnerRender adds another 8 pixels when drawing it.
            int progressionX = InnerDimensions.X + (InnerDimensions.Width / 2) - 52;
            Rectangle progressionBounds = new Rectangle(progressionX, y, progressionWidth, tileSize);

            // Create the button
            progressionButton = new Button(this, progressionBounds, "Progression+")
            {
                OnReleased = () => {
                    // Each click raises the music progress by 1 from its current value, and there
                    // is no upper bound here.
                    lobby.SceneAs<Level>().Session.Audio.Music.SetProgress(lobby.SceneAs<Level>().Session.Audio.Music.Progress+1);
                    lobby.SceneAs<Level>().Session.Audio.Apply();
                }
            };

            // Blue when idle and dark blue when pressed, so this button stands apart from the red
            // and green layer toggles.
            progressionButton.UnpressedColors.FillColor = Framework.Color98.Blue;
            progressionButton.PressedColors.FillColor = Framework.Color98.DarkBlue;

            // Adjust height for vertical scroll
            songLabelOffset += songLabelSize;
            // The extra 16 added just before and these 10 pixels leave space below the last row.
            // For one album with 2 tracks this gives 74.
            contentHeight = songLabelOffset + 10; // Add some padding for last load
            // Created after contentHeight is final, because the scroll bar is given the total
            // height at construction.
            verticalScrollBar = new ScrollBar(this, contentHeight, false);
        }


        /// <summary>
        /// Draws the window in three passes. First come the background, the 24-pixel top bar and
        /// the base content. Next the song rows are drawn inside a scissor clip, with SpriteBatch
        /// restarted so the clip takes effect. Last, with the batch restarted again without the
        /// clip, it draws the layer buttons, the progression button and the scroll bar. Song rows
        /// are enabled or disabled here each frame, so their clickability follows the scroll
        /// position.
        /// </summary>
        public override void InnerRender(Rectangle innerDimensions) {
            // Render background
            Draw.Rect(innerDimensions, Framework.Color98.Black);
            // The 24-pixel dark strip holds the layer and progression buttons. The same 24 is used
            // below as the top of the song clip area.
            Draw.Rect(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, 24), Framework.Color98.DarkGray);
            // Called after the two background rectangles so the base content draws on top of them.
            base.InnerRender(innerDimensions);

            // Calculate scrolling offset
            int scrollOffset = (int) Math.Floor(verticalScrollBar.scrollAmount);
            // Math.Floor rounds toward negative infinity. A scrollAmount of −31.4 gives −32, so
            // the first row starts 8 pixels above the inner top (Y + 24 − 32) and is clipped.
            int startY = innerDimensions.Y + 24 + scrollOffset;

            // Begin scissor test for clipping
            RasterizerState rasterizerState = new RasterizerState { ScissorTestEnable = true };
            Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice = Draw.SpriteBatch.GraphicsDevice;
            // The previous scissor rectangle is kept so it can be restored after the song rows,
            // leaving later drawing unclipped.
            Rectangle originalScissorRectangle = graphicsDevice.ScissorRectangle;
            
            // Define the clipping area (Top padding: 24, Bottom bar: 2)
            graphicsDevice.ScissorRectangle = new Rectangle(
                innerDimensions.X, 
                innerDimensions.Y + 24, // Stop clipping below the top bar
                innerDimensions.Width, 
                innerDimensions.Height - 24 - 2
            );

            // Ensure scissor test state is applied
            Draw.SpriteBatch.End();
            // The scissor rectangle only takes effect through a rasterizer state with
            // ScissorTestEnable, and that state is passed at Begin. That is why the batch is ended
            // and restarted here.
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, rasterizerState);
            
            int ScrollY = startY;
            int buttonHeight = 16;

            // Render songs and labels with proper visibility checks
            foreach (var button in songButtons)
            {
                // Rows are stacked 16 pixels apart from startY and inset 4 pixels on each side.
                // This ignores the rectangles given when the buttons were created.
                Rectangle buttonArea = new Rectangle(
                    innerDimensions.X + 4, 
                    ScrollY, 
                    innerDimensions.Width - 8, 
                    buttonHeight
                );

                // Only render if the button is *within the visible clip region*
                bool withinClip = 
                    buttonArea.Top >= innerDimensions.Y + 24 &&  // Below the top bar
                !(buttonArea.Bottom > innerDimensions.Y + innerDimensions.Height - 2);
                
                // Check if this button is a label and disable interaction
                if (labelButtons.Contains(button))
                {
                    // Headings stay disabled even when visible, so they never respond to clicks.
                    button.Disabled = true;
                }
                else
                {
                    // A song row is clickable only when fully inside the clip area. With inner Y =
                    // 100 and height 300, the area spans 124 to 398, so a row at 390 (bottom 406)
                    // is disabled while still partly drawn.
                    button.Disabled = !withinClip;
                }

                // A row is drawn if it overlaps the inner area at all. The scissor test then cuts
                // off whatever part lies outside the clip area, so partly visible rows appear
                // trimmed.
                if (buttonArea.Bottom >= innerDimensions.Top && buttonArea.Top <= innerDimensions.Bottom)
                {
                    // Drawn with this frame's computed rectangle, anchored top-left.
                    button.Render(buttonArea, Framework.Side.TopLeft);
                }
                
                // Advances by one row height whether or not the row was drawn, so positions keep
                // tracking list indexes.
                ScrollY += buttonHeight;
            }
            
            // Restore the original scissor rectangle
            Draw.SpriteBatch.End();
            // The batch is ended before the scissor rectangle is restored, so the clipped rows are
            // flushed with the clip still in place.
            graphicsDevice.ScissorRectangle = originalScissorRectangle;

            // Resumes drawing with default SpriteBatch settings and no scissor state for the
            // remaining controls.
            Draw.SpriteBatch.Begin();
            
            // Render layer buttons
            for (int l = 0; l < layerButtons.Count; l++)
            {
                var layerButton = layerButtons[l];
                // Position l maps to layer l + 1, matching the order BuildUI added the buttons in.
                // With only layers 1–4 present, l runs 0–3 and reads currentLayers[1] to [4].
                bool isActive = currentLayers[l + 1] > 0; // l+1 because layers start at currentLayers[1]
                // Color is recomputed every frame from currentLayers: green when on, red when off.
                layerButton.UnpressedColors.FillColor = isActive ? Framework.Color98.Green : Framework.Color98.Red;

                // Button X and Y are offsets inside the inner area, so the inner origin is added
                // to them.
                Point layerPosition = new Point(innerDimensions.X + layerButton.X, innerDimensions.Y + layerButton.Y);
                layerButton.Render(layerPosition);
            }
            
            // The null check guards against rendering before BuildUI has created the button.
            if (progressionButton != null)
            {
                // The extra 8 pixels shift the button right of the X worked out in BuildUI.
                Point progressionPosition = new Point(innerDimensions.X + progressionButton.X + 8, innerDimensions.Y + progressionButton.Y);
                progressionButton.Render(progressionPosition);
            }
            
            // The scroll bar gets a rectangle moved 16 pixels left and made 16 pixels taller than
            // the inner area.
            verticalScrollBar.Render(new Rectangle(innerDimensions.X - 16, innerDimensions.Y, innerDimensions.Width, innerDimensions.Height + 16));
        }
    }
}
