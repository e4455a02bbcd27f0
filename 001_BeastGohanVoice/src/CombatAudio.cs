/*
 * Plays the character's sound effects. Punch and Kick cues, the flight wind loop and other
 * players' cues each go to their own MeleeOutput instance. Every other cue plays through MCI from
 * a volume-scaled copy kept in a temporary folder. Failures are caught and passed to LogOnce, so
 * each distinct message reaches report only once. Update releases finished shots, and Dispose
 * stops everything and deletes the folder.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System;
using System.IO;

namespace BeastGohanVoice;

internal sealed class CombatAudio(string folder, System.Action<string> report)
{
    private readonly MeleeOutput melee = new(), flight = new(), others = new();
    private readonly string cache = Path.Combine(Path.GetTempPath(), "GohanEffects-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Maps each clip name to the volume its cached copy was scaled to, and each key also has an
    /// open MCI alias named "bgfx" plus that name.
    /// </summary>
    private readonly Dictionary<string, int> open = new();
    private readonly HashSet<string> messages = new();
    private readonly CuePool swings = new("PunchSwing1", "PunchSwing2", "PunchSwing3"),
        hits = new("PunchHit1", "PunchHit2", "PunchHit3");
    private readonly Random random = new();

    internal void StartFlight(int volume)
    {
        if (volume <= 0) return;
        try { flight.Play("FlightWind", folder, volume, true); LogOnce("Submitted Gohan flight loop"); }
        catch (Exception exception) { LogOnce("Failed Gohan flight loop: " + exception.Message); }
    }
    internal void StopFlight() => flight.Collect(true);
    internal void SetPaused(bool paused)
    {
        melee.SetPaused(paused); flight.SetPaused(paused); others.SetPaused(paused);
        foreach (string effect in open.Keys) mciSendStringW((paused ? "pause bgfx" : "resume bgfx") + effect, null, 0, IntPtr.Zero);
    }
    /// <summary>
    /// Flight is left out because its loop never finishes on its own, so only StopFlight or Dispose
    /// release it.
    /// </summary>
    internal void Update() { melee.Collect(false); others.Collect(false); }
    internal void PlayOther(string cue, string? clipFolder, int volume)
    {
        // Generic PunchSwing and PunchHit cues are swapped for a clip drawn from the matching
        // pool, and a null clipFolder falls back to the default folder.
        if (volume <= 0) return; string play = cue == "PunchSwing" ? swings.Draw(random) : cue == "PunchHit" ? hits.Draw(random) : cue;
        try { others.Play(play, clipFolder ?? folder, volume); LogOnce("Played another player's Gohan sound: " + play); }
        catch (Exception exception) { LogOnce("Failed other player's Gohan sound " + play + ": " + exception.Message); }
    }

    private void LogOnce(string message) { if (messages.Add(message)) report(message); }

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern uint mciSendStringW(string command, StringBuilder? result, int size, nint callback);

    private static void Command(string command)
    {
        uint err = mciSendStringW(command, null, 0, IntPtr.Zero);
        if (err != 0) throw new IOException("Windows MCI error " + err);
    }

    internal void Play(string cue, int volume)
    {
        if (volume <= 0) return; string clip = cue == "PunchSwing" ? swings.Draw(random) : cue == "PunchHit" ? hits.Draw(random) : cue, alias = "bgfx" + clip;
        try
        {
            if (cue.StartsWith("Punch", StringComparison.Ordinal) || cue.StartsWith("Kick", StringComparison.Ordinal))
            { melee.Play(clip, folder, volume); LogOnce("Submitted Gohan melee audio: " + cue); return; }
            // The copy is rebuilt only when the clip is not open or was scaled to another volume:
            // BeamCharge at 80 and then at 60 closes its alias, rewrites the file at 60 and
            // reopens it.
            if (!open.TryGetValue(clip, out int currentLevel) || currentLevel != volume)
            {
                if (open.ContainsKey(clip)) { Command("close " + alias); open.Remove(clip); }
                Directory.CreateDirectory(cache); string file = clip + ".wav", scaled = Path.Combine(cache, file);
                File.WriteAllBytes(scaled, VoiceMix.Scale(File.ReadAllBytes(Path.Combine(folder, file)), volume));
                // The volume is recorded only after open succeeds, so a failed open is retried on
                // the next call.
                Command("open \"" + scaled + "\" type waveaudio alias " + alias); open.Add(clip, volume);
            }
            Command("play " + alias + " from 0");
            LogOnce("Started Gohan effect: " + cue);
        }
        catch (Exception exception) { LogOnce("Failed Gohan effect " + clip + ": " + exception.Message); }
    }

    internal void StopCharge()
    { if (open.ContainsKey("BeamCharge")) mciSendStringW("stop bgfxBeamCharge", null, 0, IntPtr.Zero); }

    internal void Dispose()
    {
        StopFlight(); melee.Collect(true); others.Collect(true);
        // Aliases are closed before the folder is deleted, so MCI no longer holds the scaled
        // files.
        foreach (string effect in open.Keys) mciSendStringW("close bgfx" + effect, null, 0, IntPtr.Zero);
        try { if (Directory.Exists(cache)) Directory.Delete(cache, true); }
        catch (IOException exception) { report(exception.Message); }
        catch (UnauthorizedAccessException exception) { report(exception.Message); }
    }
}
