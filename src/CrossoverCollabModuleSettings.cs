/*
 * Declares the module's options: bindings with their default controller and keyboard inputs,
 * toggles, and numeric inputs for the tetromino movement timing.
 */
using Celeste.Mod.CrossoverCollab.Code.Pets;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.CrossoverCollab;

public class CrossoverCollabModuleSettings : EverestModuleSettings
{
    /// <summary>
    /// FluteButton and MapButton share the same defaults, Left Shoulder or Tab, and RotateCCWButton
    /// also defaults to Left Shoulder on a controller.
    /// </summary>
    [DefaultButtonBinding(Buttons.LeftShoulder, Keys.Tab)]
    [SettingName("CrossoverCollab_Settings_FluteButton")]
    public ButtonBinding FluteButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftShoulder, Keys.Tab)]
    [SettingName("CrossoverCollab_Settings_MapButton")]
    public ButtonBinding MapButton { get; set; }

    /// <summary>
    /// Has no SettingName attribute, unlike the other options here.
    /// </summary>
    public bool PetEnabled { get; set; }

    [SettingName("CrossoverCollab_Settings_TASMode")]
    [SettingSubText("Change water mechanics in Just a Dream to be TASable.\nNot recommended for normal gameplay.")]
    public bool TASMode { get; set; }

    // Tetris keybinds, because i found it funny
    [DefaultButtonBinding(Buttons.RightTrigger, Keys.Space)]
    [SettingName("CrossoverCollab_Settings_HardDropButton")]
    public ButtonBinding HardDropButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftThumbstickDown, Keys.Down)]
    [SettingName("CrossoverCollab_Settings_SoftDropButton")]
    public ButtonBinding SoftDropButton { get; set; }

    [DefaultButtonBinding(Buttons.RightShoulder, Keys.Z)]
    [SettingName("CrossoverCollab_Settings_RotateCWButton")]
    public ButtonBinding RotateCWButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftShoulder, Keys.Up)]
    [SettingName("CrossoverCollab_Settings_RotateCCWButton")]
    public ButtonBinding RotateCCWButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftThumbstickUp, Keys.X)]
    [SettingName("CrossoverCollab_Settings_Rotate180Button")]
    public ButtonBinding Rotate180Button { get; set; }

    [DefaultButtonBinding(Buttons.LeftTrigger, Keys.LeftShift)]
    [SettingName("CrossoverCollab_Settings_HoldButton")]
    public ButtonBinding HoldButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftThumbstickLeft, Keys.Left)]
    [SettingName("CrossoverCollab_Settings_LeftButton")]
    public ButtonBinding LeftButton { get; set; }

    [DefaultButtonBinding(Buttons.LeftThumbstickRight, Keys.Right)]
    [SettingName("CrossoverCollab_Settings_RightButton")]
    public ButtonBinding RightButton { get; set; }

    /// <summary>
    /// SettingNumberInput(false, 3) disallows negative values and limits entry to three characters.
    /// ARR and DAS are counted in frames and both start at 6.
    /// </summary>
    [SettingName("CrossoverCollab_Settings_ARR")]
    [SettingSubText("Frames at which tetronimoes move when holding down movement keys.")]
    [SettingNumberInput(false, 3)]
    public float ARR { get; set; } = 6;

    [SettingName("CrossoverCollab_Settings_DAS")]
    [SettingSubText("Frames between initial keypress and ARR starting.")]
    [SettingNumberInput(false, 3)]
    public float DAS { get; set; } = 6;

    /// <summary>
    /// SDF starts at 1, has no subtext and accepts up to five characters.
    /// </summary>
    [SettingName("CrossoverCollab_Settings_SDF")]
    [SettingNumberInput(false, 5)]
    public float SDF { get; set; } = 1;
}
