/*
 * Per-session state for the module; members marked YamlIgnore are not written to the saved
 * session, so only HasShadowDash persists across a save and reload.
 */
using System.Collections.Generic;
using Celeste.Mod.CrossoverCollab.Deathwish;
using YamlDotNet.Serialization;

namespace Celeste.Mod.CrossoverCollab;

public class CrossoverCollabModuleSession : EverestModuleSession
{
    [YamlIgnore]
    public List<DeathwishBerry> StoredDeathBerries;
    [YamlIgnore]
    public int CyretixSharedHealth;
    [YamlIgnore]
    public bool hasFallingDash;
    public bool HasShadowDash { get; set; }
    [YamlIgnore]
    public bool ShadowDashActive { get; set; }
    [YamlIgnore]
    public bool IsUsingComputer { get; set; }
}
