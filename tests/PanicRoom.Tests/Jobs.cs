/*
 * Runs the built mod end to end. Each test writes a line-based script to the standard input of the
 * stub runner, started in a fresh temporary folder that can first be seeded with a preferences
 * file, and then checks the text the runner prints. The shared script fragments place a panic room
 * at the origin and put the player at fixed spots around it. Items and After cut the output into
 * the parts a test checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PanicRoom.Tests;

/// <summary>Each test runs the mod from the start, through the runner, on a script of its own.</summary>
public class Jobs
{
    /// <summary>
    /// Finds the runner by swapping the tests/PanicRoom.Tests part of this assembly's output folder
    /// for stubs/Runner. This relies on both projects building to matching relative paths under one
    /// root.
    /// </summary>
    static readonly string Runner = Path.Combine(AppContext.BaseDirectory
        .Replace(Path.Combine("tests", "PanicRoom.Tests"), Path.Combine("stubs", "Runner")), "Runner.dll");

    // The room at the origin, its door facing +z; then the player outside its door, inside it,
    // at the LOCKDOWN button and at the screens.
    const string Room = "buy pr_panicroom\nhold pr_panicroom\nat 0 0 -6\nlook 0 0 0\nkey E\nframes 1\n";
    const string Outside = "at -0.6 0 4\nlook -0.6 1.2 1.9\n";
    const string AtDoor = "at 0 0 0\nlook -0.6 1.2 1.9\n";
    const string AtButton = "at 0 0 0\nlook 0.45 1.3 1.5\n";
    const string AtScreens = "at 0 0 0\nlook -0.35 1.25 -1.5\n";

    /// <summary>
    /// Holds the folder of the latest Run only, so a test that reads files sees those of its last
    /// run.
    /// </summary>
    string _dir;

    /// <summary>
    /// Each call gets a new temporary working folder, so preferences and saves never carry over
    /// between runs. When prefs is given, it is written under a [PanicRoom] section before the
    /// runner starts; when it is null, the first test reads back the file the mod wrote itself.
    /// </summary>
    string Run(string script, string prefs = null)
    {
        _dir = Directory.CreateTempSubdirectory("panicroom").FullName;
        if (prefs != null)
        {
            Directory.CreateDirectory(Path.Combine(_dir, "UserData"));
            File.WriteAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg"), "[PanicRoom]\n" + prefs + "\n");
        }
        var psi = new ProcessStartInfo("dotnet", Runner)
        { WorkingDirectory = _dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var p = Process.Start(psi);
        p.StandardInput.Write(script);
        p.StandardInput.Close();
        // All output is read before WaitForExit, so the child never blocks on a full output pipe
        // while the test waits for it to exit.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>What each run of `items` printed, in order.</summary>
    static string[] Items(string output) => output.Split("> items")[1..];

    /// <summary>The output after the last echo of the given command.</summary>
    static string After(string output, string command) => output[(output.LastIndexOf("> " + command) + command.Length + 2)..];

    [Fact]
    public void StartListsTheItemsInBothShopsAndWritesThePreferences()
    {
        var o = Run("shop\n");
        Assert.Contains("[PanicRoom] Panic Room loaded.", o);
        foreach (var shop in new[] { "Dan's Hardware", "Handy Hank's Hardware" })
        {
            Assert.Contains(shop + ": pr_panicroom Panic Room $9500", o);
            Assert.Contains(shop + ": pr_secretshelf Secret Bookshelf Door $1800", o);
            Assert.Contains(shop + ": pr_bookwall Bookshelf Wall $900", o);
        }
        var cfg = File.ReadAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg"));
        Assert.Contains("SecondsToLoseThePolice = 12", cfg);
        Assert.Contains("PriceMultiplier = 1", cfg);
    }

    [Fact]
    public void PricesFollowTheMultiplierAndBelowZeroIsFree()
    {
        // 9500 × 0.5 gives $4750. A multiplier of -2 prices the item at $0 rather than paying the
        // buyer, so cash stays at 50000.
        Assert.Contains("Dan's Hardware: pr_panicroom Panic Room $4750", Run("shop\n", "PriceMultiplier = 0.5"));
        var o = Run("shop\nbuy pr_bookwall\n", "PriceMultiplier = -2.0");
        Assert.Contains("Handy Hank's Hardware: pr_bookwall Bookshelf Wall $0", o);
        Assert.Contains("Bought Bookshelf Wall for $0 (cash $50000)", o);
    }

    [Fact]
    public void TheRoomIsPlacedOnTheGroundAndRTurnsIt()
    {
        var o = Run("buy pr_panicroom\nhold pr_panicroom\nat 0 0 -6\nlook 0 0 0\nkey R\nframes 1\nkey E\nframes 1\nitems\n");
        Assert.Contains("GUI: [E] Place the Panic Room    [R] Turn", o);
        Assert.Contains("pr_panicroom prm_1 at (0.00, 0.00, 0.00) yaw 90 channel 0", Items(o)[^1]);
    }

    [Fact]
    public void ShelvesSnapIntoWallSlotsFacingTheCameraAndAProblemBlocks()
    {
        // The first bookwall attempt aims at the window slot at (18, 0, 3) and is refused. The
        // bookwall placed afterwards therefore gets prm_2, and no third id exists.
        var o = Run("mods housebuilder\nbuy pr_secretshelf\nbuy pr_bookwall\nhold pr_secretshelf\nat 15 0 -3\nlook 15 1.5 0\n"
                  + "key E\nframes 1\nhold pr_bookwall\nat 20 0 3\nlook 18 1.5 3\nkey E\nframes 1\nlook 18 1.5 1\nkey R\nframes 1\nkey E\nframes 1\nitems\n");
        Assert.Contains("GUI: A window stands in this wall slot", o);
        var items = Items(o)[^1];
        Assert.Contains("pr_secretshelf prm_1 at (15.00, 0.00, 0.00) yaw 180", items);
        Assert.Contains("pr_bookwall prm_2 at (18.00, 0.00, 1.00) yaw 270", items);
        Assert.DoesNotContain("prm_3", items);
    }

    [Fact]
    public void WithoutHouseBuilderShelvesStandOnTheGround()
    {
        var o = Run("buy pr_secretshelf\nhold pr_secretshelf\nat 15 0 -3\nlook 15 0 0\nkey E\nframes 1\nitems\n");
        Assert.Contains("bookshelves stand on the floor", o);
        Assert.Contains("pr_secretshelf prm_1 at (15.00, 0.00, 0.00) yaw 0", o);
    }

    [Fact]
    public void EOpensTheDoorAt140DegreesASecondAndClosesIt()
    {
        // The numbers show that frames advance 1/60 s each: 30 frames at 140° a second swing the
        // hinge to -70. The next 30 frames stop at -105 instead of -140. Closing 105° takes 0.75
        // s, less than 60 frames. Channel 2 means open and 0 means closed.
        var o = Run(Room + Outside + "frames 1\nkey E\nframes 30\nitems\nframes 30\nitems\nlook -1.4 1.2 2.3\nkey E\nframes 60\nitems\n");
        Assert.Contains("GUI: [E] Pull the book (open)", o);
        Assert.Contains("GUI: [E] Close the bookshelf", o);
        var items = Items(o);
        Assert.Contains("channel 2 hinge -70.0", items[0]);
        Assert.Contains("channel 2 hinge -105.0", items[1]);
        Assert.Contains("channel 0 hinge 0.0", items[2]);
    }

    [Fact]
    public void LockdownSealsTheRoomAgainstOutsidersButOpensFromInside()
    {
        // items[1] follows an outsider's E, which leaves the door sealed on channel 3. items[2]
        // follows E from inside, which lifts lockdown and opens the door fully within 60 frames.
        var o = Run(Room + AtButton + "key E\nframes 1\nitems\n" + Outside + "key E\nframes 1\nitems\n" + AtDoor + "key E\nframes 60\nitems\n");
        Assert.Contains("LOCKDOWN. Door sealed.", o);
        Assert.Contains("GUI: Locked from the inside", o);
        Assert.Contains("Locked down    [E] Unlock and open", o);
        var items = Items(o);
        Assert.Contains("channel 3 hinge 0.0 alarm on", items[1]);
        Assert.Contains("channel 2 hinge -105.0 alarm off", items[2]);
    }

    [Fact]
    public void LiftingLockdownLeavesTheDoorShut()
    {
        // The door is opened from outside first, then locked and unlocked; afterwards it stays at
        // hinge 0 instead of returning to open.
        var o = Run(Room + Outside + "key E\nframes 60\n" + AtButton + "key E\nframes 60\nkey E\nframes 60\nitems\n");
        Assert.Contains("Lockdown lifted.", o);
        Assert.Contains("channel 0 hinge 0.0 alarm off", Items(o)[^1]);
    }

    [Fact]
    public void HidingInALockedRoomLosesThePolice()
    {
        // 600 frames are 10 s, short of the 12 s default. In the second run 725 frames (about 12.1
        // s) pass the wait, and the new wanted state restarts the countdown at 12 s.
        var o = Run(Room + AtButton + "key E\nwanted on\nframes 600\n");
        Assert.Contains("police lose you in 12s", o);
        Assert.DoesNotContain("lost your trail", o);
        o = Run(Room + AtButton + "key E\nwanted on\nframes 725\nwanted on\nframes 60\n");
        Assert.Contains("(notification, safe) Panic Room: The police lost your trail.", o);
        Assert.Contains("police lose you in 12s", After(o, "frames 60"));
    }

    [Fact]
    public void TheWaitIsClampedFrom3To120Seconds()
    {
        // 200 clamps down to 120 and 1 clamps up to 3; 190 frames (about 3.2 s) then outlast the 3
        // s wait.
        Assert.Contains("police lose you in 120s", Run(Room + AtButton + "key E\nwanted on\nframes 2\n", "SecondsToLoseThePolice = 200.0"));
        var o = Run(Room + AtButton + "key E\nwanted on\nframes 190\n", "SecondsToLoseThePolice = 1.0");
        Assert.Contains("police lose you in 3s", o);
        Assert.Contains("lost your trail", o);
    }

    [Fact]
    public void TheCountdownStartsOverAfterLeavingOrLiftingLockdown()
    {
        // After 5 s of countdown, stepping out and back shows the full 12 s again. Lifting and
        // relocking on consecutive frames does the same.
        var o = Run(Room + AtButton + "key E\nwanted on\nframes 300\nat 0 0 -6\nframes 1\n" + AtButton + "frames 1\n");
        Assert.Contains("police lose you in 12s", After(o, "at 0 0 -6"));
        o = Run(Room + AtButton + "key E\nwanted on\nframes 300\nkey E\nframes 1\nkey E\nframes 1\n");
        var relocked = After(o, "frames 300");
        Assert.Contains("GUI: [E] Lift lockdown | Lockdown lifted.\n", relocked);
        Assert.Contains("police lose you in 12s", relocked);
    }

    [Fact]
    public void TheScreensOpenTheViewerOrSayThereAreNoCameras()
    {
        // With the cameras mod, E opens the viewer on feed 0, which the Security Cameras stub
        // names Front door.
        Assert.Contains("GUI: No security cameras (Security Cameras or Fortify Your Base adds them)", Run(Room + AtScreens + "frames 1\n"));
        var o = Run("mods cameras\n" + Room + AtScreens + "key E\nframes 1\n");
        Assert.Contains("Watch your cameras", o);
        Assert.Contains("Security Cameras: viewer opened on feed 0 (Front door)", o);
    }

    [Fact]
    public void AGuestsDoorIsRecordedByTheHost()
    {
        var o = Run(Room + "guest on\n" + Outside + "key E\nframes 2\nsave\nload\nitems\n");
        Assert.Contains("prm_1 at (0.00, 0.00, 0.00) yaw 0 channel 2", Items(o)[^1]);
    }

    [Fact]
    public void TheHostClampsTheStateAndIgnoresBadMessages()
    {
        // A state of 7 is clamped to 3 (lockdown). An unknown id, a missing value and a non-number
        // change nothing, even after save and load.
        var o = Run(Room + "net pr_door prm_1 7\nframes 1\nitems\nnet pr_door prm_2 2\nnet pr_door prm_1\nnet pr_door prm_1 x\nframes 1\nsave\nload\nitems\n");
        Assert.All(Items(o), i => Assert.Contains("channel 3 hinge 0.0 alarm on", i));
    }

    [Fact]
    public void SaveAndLoadBringTheItemsBackWithTheirState()
    {
        // The save holds lockdown. E lifts it before the first listing, and load restores channel
        // 3.
        var o = Run(Room + AtButton + "key E\nframes 1\nsave\nkey E\nframes 1\nitems\nload\nitems\n");
        var items = Items(o);
        Assert.Contains("channel 0 hinge 0.0 alarm off", items[0]);
        Assert.Contains("pr_panicroom prm_1 at (0.00, 0.00, 0.00) yaw 0 channel 3 hinge 0.0 alarm on", items[1]);
    }

    [Fact]
    public void DevShelfSnapsAShelfAndReportsWhatStopsIt()
    {
        // Without housebuilder this fails outright. The second run covers, in order, an unknown
        // item, a ray meeting no slot, a slot blocked by a window and a slot that gets filled.
        Assert.Contains("no WallSlots", Run("devshelf pr_bookwall 13 1.6 -3 13 1.5 0\n"));
        var o = Run("mods housebuilder\ndevshelf nope 1 1 1 2 2 2\ndevshelf pr_bookwall 0 1.6 -30 0 1.6 -40\n"
                  + "devshelf pr_bookwall 20 1.6 3 18 1.5 3\ndevshelf pr_bookwall 13 1.6 -3 13 1.5 0\nitems\n");
        Assert.Contains("no item nope", o);
        Assert.Contains("no slot", o);
        Assert.Contains("problem: A window stands in this wall slot @(18.00, 0.00, 3.00)", o);
        Assert.Contains("placed pr_bookwall @(13.00, 0.00, 0.00) yaw 180", o);
        Assert.Contains("pr_bookwall prm_1 at (13.00, 0.00, 0.00) yaw 180", Items(o)[^1]);
    }

    [Fact]
    public void DevDoorSwingsTheNearestSecretShelf()
    {
        // The first devdoor point is too far from the shelf at (15, 0, 0); the second is near
        // enough to open it.
        var o = Run("buy pr_secretshelf\nhold pr_secretshelf\nat 15 0 -3\nlook 15 0 0\nkey E\nframes 1\n"
                  + "devdoor 40 0 0 open\ndevdoor 15 0 1 open\nframes 5\nitems\n");
        Assert.Contains("no shelf near", o);
        Assert.Contains("door open", o);
        Assert.Contains("pr_secretshelf prm_1 at (15.00, 0.00, 0.00) yaw 0 channel 0 hinge -95.0", Items(o)[^1]);
    }
}
