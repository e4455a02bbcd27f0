// The host's part: lays out the game folder, has the loader start the plugins, loads the game's content, and plays a run from words.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using EntityStates;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace Example
{
    /// <summary>
    /// Static state shared by every call: booted makes Boot run once, and loadout holds the picks
    /// of the current Play. Play drives the rest word by word.
    /// </summary>
    public static class Host
    {
        /// <summary>Every line the host prints: the loader's and plugins' log lines and what happens in a run.</summary>
        public static event Action<string> Printed = Console.WriteLine;

        /// <summary>
        /// The game folder sits in a "Game" folder beside the running program.
        /// </summary>
        public static string GameFolder => Path.Combine(AppContext.BaseDirectory, "Game");

        private static bool booted;

        /// <summary>
        /// The null-conditional call makes Print do nothing once every handler is removed from
        /// Printed.
        /// </summary>
        public static void Print(string line) => Printed?.Invoke(line);

        /// <summary>Copies each plugin with its files to BepInEx/plugins/&lt;assembly&gt;/; the config folder and what the user put in it stay.</summary>
        public static void LayOut(string gameFolder)
        {
            string plugins = Path.Combine(gameFolder, "BepInEx", "plugins");
            // The whole plugins folder is deleted first, so files of plugins no longer built don't
            // linger there.
            if (Directory.Exists(plugins)) Directory.Delete(plugins, true);
            string built = Path.Combine(AppContext.BaseDirectory, "plugins");
            foreach (string file in Directory.EnumerateFiles(built, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the built plugins folder, so a plugin's
                // subfolders come across unchanged.
                string target = Path.Combine(plugins, Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Directory.CreateDirectory(Path.Combine(gameFolder, "BepInEx", "config"));
        }

        /// <summary>Once a process: the game folder is laid out, the loader starts the plugins, and the game's content loads.</summary>
        public static void Boot()
        {
            // booted is set before any work, so if a later step throws, further calls still return
            // here and don't retry.
            if (booted) return;
            booted = true;
            // Log lines are moved from the console to Print, so whatever handles Printed also sees
            // the loader's and plugins' logs.
            ManualLogSource.LineLogged -= Console.WriteLine;
            ManualLogSource.LineLogged += Print;
            LayOut(GameFolder);
            GameContent.Build();
            // The plugins start after the game content is built and before
            // RoR2Application.LoadGame, so what they add at startup is in place when the game
            // loads.
            Chainloader.Start(GameFolder);
            RoR2Application.LoadGame();
            NetworkServer.messageLog = Print;
            EntityStateMachine.StateEntered += (machine, state) => Print($"[state] {Name(machine.gameObject)} {machine.customName}: {state.GetType().Name}");
            GlobalEventManager.onServerDamageDealt += report =>
                Print($"[hit] {Name(report.attacker)} -> {Name(report.victim ? report.victim.gameObject : null)} {report.damageDealt.ToString("0.##", CultureInfo.InvariantCulture)}");
            GlobalEventManager.onCharacterDeathGlobal += report =>
                Print($"[death] {Name(report.victim ? report.victim.gameObject : null)} (by {Name(report.attacker)})");
        }

        /// <summary>
        /// Unity's null check also treats destroyed objects as missing, giving "none". Removing
        /// "(Clone)" makes spawned copies print the prefab's name.
        /// </summary>
        private static string Name(GameObject gameObject) => gameObject ? gameObject.name.Replace("(Clone)", "") : "none";

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>The survivor the player picks.</summary>
        public static SurvivorDef Survivor => SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab("BeastGohanBody"));

        /// <summary>The local player's body.</summary>
        public static CharacterBody Player => LocalUserManager.GetFirstLocalUser()?.cachedBody;

        /// <summary>
        /// Maps each slot to a variant index. Play clears it, and a later loadout word for the same
        /// slot replaces the earlier pick.
        /// </summary>
        private static readonly Dictionary<SkillSlot, int> loadout = new Dictionary<SkillSlot, int>();

        /// <summary>
        /// Runs after run and stage start, so the player's body at that point gets the picks.
        /// Before a run, Player is null and this would throw.
        /// </summary>
        private static void ApplyLoadout()
        {
            foreach (var pick in loadout)
                Player.skillLocator.GetSkill(pick.Key).SelectVariant(pick.Value);
        }

        /// <summary>A plain body of the given team, distance metres in front of the player.</summary>
        private static CharacterBody Spawn(TeamIndex team, float distance, float health)
        {
            Transform player = Player.transform;
            // The aim flattened onto the ground plane and scaled to length 1, so a downward aim
            // still spawns at ground level.
            Vector3 forward = Vector3.ProjectOnPlane(Player.inputBank.aimDirection, Vector3.up).normalized;
            // Allies turn 90 degrees about the up axis, which in Unity puts them at the player's
            // right rather than ahead.
            if (team == TeamIndex.Player) forward = Quaternion.AngleAxis(90f, Vector3.up) * forward;
            // LookRotation(-forward) makes the spawned body face the player.
            GameObject body = UnityEngine.Object.Instantiate(GameContent.EnemyBody, player.position + forward * distance, Quaternion.LookRotation(-forward));
            CharacterBody character = body.GetComponent<CharacterBody>();
            character.teamComponent.teamIndex = team;
            // A health of 0 or less keeps the prefab's own base max health.
            if (health > 0f) character.baseMaxHealth = health;
            NetworkServer.Spawn(body);
            // One frame step lets the new body be processed before it is returned.
            FrameLoop.Step();
            return character;
        }

        /// <summary>
        /// Squared distance orders bodies the same as distance without a square root. The result is
        /// null when no monster is alive.
        /// </summary>
        private static CharacterBody NearestEnemy() => TeamComponent.GetTeamMembers(TeamIndex.Monster)
            .Select(t => t.GetComponent<CharacterBody>())
            .Where(b => b && b.healthComponent.alive)
            .OrderBy(b => (b.corePosition - Player.corePosition).sqrMagnitude)
            .FirstOrDefault();

        private static void Status()
        {
            CharacterBody body = Player;
            HealthComponent health = body.healthComponent;
            var ci = CultureInfo.InvariantCulture;
            Print(string.Format(ci, "[status] {0} health {1:0.##}/{2:0.##} shield {3:0.##} alive {4}", Name(body.gameObject), health.health, health.fullHealth, health.shield, health.alive));
            Print(string.Format(ci, "[status] damage {0:0.##} attackSpeed {1:0.###} moveSpeed {2:0.##} armor {3:0.##} regen {4:0.##} crit {5:0.##} jumps {6}",
                body.damage, body.attackSpeed, body.moveSpeed, body.armor, body.regen, body.crit, body.maxJumpCount));
            Print("[status] buffs " + string.Join(", ", body.ActiveBuffs().Select(b => b.Key.name + " x" + b.Value)));
            BuffDef tension = BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex("GohanTension"));
            // Prints 0 when no buff def is found under that name.
            Print("[status] tension " + (tension ? body.GetBuffCount(tension) : 0));
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                Print($"[status] machine {machine.customName}: {(machine.state == null ? "none" : machine.state.GetType().Name)}");
            foreach (GenericSkill skill in body.skillLocator.allSkills)
                Print(string.Format(ci, "[status] skill {0}: stock {1}/{2} cooldown {3:0.##}", skill.skillDef ? skill.skillDef.skillName : "none", skill.stock, skill.maxStock, skill.cooldownRemaining));
        }

        /// <summary>Plays the words in order, one game.</summary>
        public static void Play(IEnumerable<string> words)
        {
            Boot();
            loadout.Clear();
            foreach (string word in words)
            {
                // A word is a name plus colon-separated arguments: "enemy:10:500" gives parts
                // ["enemy", "10", "500"], a monster 10 metres ahead with 500 max health.
                string[] parts = word.Split(':');
                switch (parts[0])
                {
                    case "select":
                        CharacterSelectController.Open(Survivor);
                        break;
                    case "loadout":
                        // The slot name matches without regard to case: "loadout:secondary:1"
                        // picks variant 1 of the Secondary slot. An unknown name throws
                        // ArgumentException, which Main reports with exit code 2.
                        loadout[(SkillSlot)Enum.Parse(typeof(SkillSlot), parts[1], true)] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "run":
                        Run.StartRun(Survivor);
                        ApplyLoadout();
                        break;
                    case "stage":
                        Stage.AdvanceStage();
                        ApplyLoadout();
                        break;
                    case "player2":
                        LocalUserManager.EnsureFirstLocalUser();
                        NetworkClient client = NetworkServer.AddRemoteClient();
                        // The server's connection for the new client is looked up by the client's
                        // connection id and joined as the picked survivor.
                        NetworkUser.Join(NetworkServer.connections[client.connection.connectionId], Survivor);
                        break;
                    case "enemy":
                        Spawn(TeamIndex.Monster, Number(parts[1]), parts.Length > 2 ? Number(parts[2]) : 0f);
                        break;
                    case "ally":
                        Spawn(TeamIndex.Player, Number(parts[1]), 0f);
                        break;
                    case "aim":
                        Vector3 flat = Vector3.ProjectOnPlane(Player.inputBank.aimDirection, Vector3.up).normalized;
                        // The axis Cross(up, flat) points to the player's right, and a negative
                        // angle about it tilts upward, so "aim:30" aims 30 degrees above level.
                        // Each aim word starts from the level direction, so it replaces the
                        // earlier pitch rather than adding to it.
                        Player.inputBank.aimDirection = Quaternion.AngleAxis(-Number(parts[1]), Vector3.Cross(Vector3.up, flat)) * flat;
                        break;
                    case "hold":
                        Player.inputBank.HostHold(parts[1], true);
                        // The input stays held for FrameLoop.Run of the given number, then is
                        // released.
                        FrameLoop.Run(Number(parts[2]));
                        Player.inputBank.HostHold(parts[1], false);
                        break;
                    case "press":
                        Player.inputBank.HostPress(parts[1]);
                        FrameLoop.Step();
                        break;
                    case "key":
                        Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                        FrameLoop.Step();
                        break;
                    case "hurt":
                        CharacterBody enemy = NearestEnemy();
                        // The damage is credited to the nearest living monster, or to no attacker
                        // when there is none.
                        Player.healthComponent.TakeDamage(new DamageInfo
                        {
                            attacker = enemy ? enemy.gameObject : null,
                            inflictor = enemy ? enemy.gameObject : null,
                            damage = Number(parts[1]),
                            position = Player.corePosition,
                            procCoefficient = 1f,
                            damageType = DamageType.Generic,
                        });
                        FrameLoop.Step();
                        break;
                    case "wait":
                        FrameLoop.Run(Number(parts[1]));
                        break;
                    case "status":
                        Status();
                        break;
                    default:
                        // Words before an unknown one have already been played when this throws.
                        throw new ArgumentException("Unknown word: " + word);
                }
            }
        }
    }
}
